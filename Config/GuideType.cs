/*
 * Numbers guide step kinds: Dialogue is 1, and Interaction follows as 2.
 */
namespace Config
{
    public enum GuideType
    {
        Dialogue = 1,
        Interaction,
    }
}
