using System;

namespace Obdenix.Runtime
{
    /// <summary>Days a schedule runs on; Monday takes bit 0 and Sunday bit 6.</summary>
    [Flags]
    public enum ScheduleDays
    {
        None = 0,
        Monday = 1 << 0,
        Tuesday = 1 << 1,
        Wednesday = 1 << 2,
        Thursday = 1 << 3,
        Friday = 1 << 4,
        Saturday = 1 << 5,
        Sunday = 1 << 6,
    }
}
