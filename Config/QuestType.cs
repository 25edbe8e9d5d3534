namespace Config
{
    /// <summary>
    /// These are explicit codes; ClickCoin 11 and CompleteListQuest 12 sit below the hundreds.
    /// </summary>
    public enum QuestType
    {
        Item = 100,
        Room = 200,
        Employee = 300,
        Ad = 500,
        ClickCoin = 11,
        CompleteListQuest = 12,
    }
}
