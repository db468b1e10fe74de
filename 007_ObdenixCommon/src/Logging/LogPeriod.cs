namespace Obdenix.Common.Logging
{
    /// <summary>
    /// Time range filter for reading logs.
    /// </summary>
    public enum LogPeriod
    {
        Today,
        Yesterday,
        All,
        Day,
        LastMinute,
        UnlimitedDate
    }
}
