namespace Config
{
    /// <summary>
    /// The explicit values are out of order: Chef 200 is lower than Waiter 300.
    /// </summary>
    public enum JobType
    {
        Waiter = 300,
        Chef = 200,
        SpringWaiter = 700,
        MuseumWaiter = 1000,
    }
}
