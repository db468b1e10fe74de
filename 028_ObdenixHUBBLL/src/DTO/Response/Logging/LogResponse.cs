using Obdenix.HUB.BLL.Core.Logging;

namespace Obdenix.HUB.BLL.DTO.Response.Logging
{
    /// <summary>
    /// Response object for the logging query API
    /// </summary>
    /// <remarks>
    /// Created: 03/11/2021
    /// </remarks>
    public class LogResponse
    {
        #region Properties

        /// <summary>
        /// The current date and time of the server this instance is running on
        /// </summary>
        /// <remarks>
        /// Created: 03/11/2021
        /// </remarks>
        public string TimeOnServer { get; set; }

        /// <summary>
        /// The log entries retrieved with the query
        /// </summary>
        /// <remarks>
        /// Created: 03/11/2021
        /// </remarks>
        public List<FileLogEntryModel> Logs { get; set; }

        #endregion
    }
}
