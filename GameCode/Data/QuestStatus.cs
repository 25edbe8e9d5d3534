/*
 * Quest progress stages numbered in tens: Idle, Complete, then End.
 */
namespace GameCode.Data
{
    public enum QuestStatus
    {
        Idle = 10,
        Complete = 20,
        End = 30,
    }
}
