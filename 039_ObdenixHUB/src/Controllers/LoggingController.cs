/*
 * Admin-only endpoints for reading, clearing and exporting the hub's logs. GetLogs and
 * ClearAllLogs pass straight through to the logging service and return its ResponseResult.
 * ExportLogs instead reads entries for a period through LogHelper and, unless ExportAll is set,
 * filters them by level. It sorts them newest first and returns them as a plain-text file with one
 * comma-separated line per entry.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.Core.Logging;
using Obdenix.HUB.BLL.DTO.Request.Logging;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.Web.Common.Logging.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Placed on the class, so every action below requires the Admin right.
    /// </summary>
    [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.Admin })]
    /// <summary>
    /// Handles logging 
    /// </summary>
    /// <seealso cref="BaseApiAuthController" />
    public class LoggingController : BaseApiAuthController
    {
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingController" /> class.
        /// </summary>
        /// <param name="loggingService">The LoggingService.</param>
        /// <param name="session">The SessionService.</param>
        /// <param name="security">The security.service.</param>
        public LoggingController(ILoggingService loggingService, IAuthSessionService session,
            ISecurityService security) : base(session, security)
        {
            this._loggingService = loggingService;
        }

        /// <summary>
        /// Get the HUB logs
        /// </summary>
        /// <param name="getLogsParams"></param>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetLogs([FromBody] GetLogsRequest getLogsParams)
        {
            // The request DTO is forwarded unchanged, and the service builds the returned result.
            var result = await _loggingService.GetLogs(getLogsParams);
            return result;
        }

        /// <summary>
        /// Clears all the logs
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> ClearAllLogs()
        {
            var result = await _loggingService.ClearAllLogs();
            return result;
        }

        /// <summary>
        /// Exports the log(s) of the hub
        /// </summary>
        /// <param name="exportLogsParams">The log export request parameters</param>
        /// <returns>The file with the log(s)</returns>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> ExportLogs([FromBody] ExportLogsRequest exportLogsParams)
        {
            try
            {
                // Entries are read by the requested period through LogHelper rather than through
                // the logging service.
                var loggedEntries = await LogHelper.GetLogEntriesAsync(exportLogsParams.Period);
                // Each entry is copied into a FileLogEntryModel, with LevelName set to the level's
                // enum name.
                var allLoggedEntries = loggedEntries.Select(p => new FileLogEntryModel()
                {
                    Created = p.Created, Level = p.Level, Message = p.Message, LevelName = p.Level.ToString()
                }).ToList();

                List<FileLogEntryModel> entries;
                // With ExportAll false, only entries whose Level appears in Levels are kept. For
                // example, Levels holding a single level keeps just entries of that level.
                if (!exportLogsParams.ExportAll)
                {
                    entries = allLoggedEntries.Where(p => exportLogsParams.Levels.Contains(p.Level)).ToList();
                }
                else
                {
                    entries = allLoggedEntries;
                }

                // Newest entries come first in the exported file.
                entries = entries.OrderByDescending(p => p.Created).ToList();

                var sb = new StringBuilder();

                foreach (var entry in entries)
                {
                    // Each line holds level, creation time and message joined by commas. The time
                    // uses the current culture's default format, and the message is appended as
                    // is.
                    sb.AppendLine(entry.Level.ToString() + "," + entry.Created.ToString() + "," + entry.Message);
                }

                // The stream is not disposed here. File takes it, and the result disposes it after
                // the response is written.
                var fileStream = new MemoryStream();
                // leaveOpen keeps the MemoryStream usable after the writer is disposed, and
                // resetting Position to 0 lets the response read from the start.
                await using (var streamWriter = new StreamWriter(fileStream, leaveOpen: true))
                {
                    await streamWriter.WriteAsync(sb.ToString());
                    await streamWriter.FlushAsync();
                    fileStream.Position = 0;
                }

                return File(fileStream, "text/plain", "test");
            }
            catch (Exception)
            {
                // Any exception while reading, filtering or writing yields this plain-text message
                // instead of a file.
                return Content("Error exporting box log(s)");
            }
        }
    }
}
