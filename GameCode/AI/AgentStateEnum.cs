namespace GameCode.AI
{
    /// <summary>
    /// Indexes into a controller's managed states, in the order they were registered.
    /// </summary>
    public enum AgentStateEnum
    {
        Normal = 0,
    }
}
