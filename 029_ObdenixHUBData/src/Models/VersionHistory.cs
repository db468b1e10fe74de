using System;

namespace Obdenix.HUB.Data.Models
{

    /// <summary>
    /// Version history
    /// </summary>
    public class VersionHistory
    {
        /// <summary>
        /// Primary key of the version history
        /// </summary>
        public int VersionHistoryId { get; set; }

        /// <summary>
        /// Get or sets the script file name
        /// </summary>
        public string ScriptFileName { get; set; }

        /// <summary>
        /// Get or sets the date when the script has been executed on the current database
        /// </summary>
        public DateTime CreatedDate { get; set; }
    }
}
