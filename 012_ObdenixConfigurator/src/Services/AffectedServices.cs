using System;

namespace Obdenix.Configurator.Services
{
    /// <summary>What one full pending operation touches on each service.</summary>
    [Flags]
    public enum AffectedServices
    {
        /// <summary>
        /// These are flags, so values combine bitwise. Both equals 3.
        /// </summary>
        None = 0,
        Hub = 1,
        Api = 2,
        Both = Hub | Api
    }
}
