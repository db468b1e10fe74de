using System;

namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// Current Database version only for Obdenix internals.
    /// This is not the app version
    /// </summary>
    public class Version
    {
        /// <summary>
        /// Get or sets the current version
        /// </summary>
        public string CurrentVersion { get; set; }
    }
}
