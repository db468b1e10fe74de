/*
 * Reads and clears the application's log files and wraps the outcome in a ResponseResult. GetLogs
 * loads the entries for the requested period through LogHelper, maps each one to a display model
 * and adds the server's current time. ClearAllLogs asks LogHelper to delete every log file. Both
 * methods catch every exception, log it through Serilog and return a localized error text instead
 * of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.Core.Logging;
using Obdenix.HUB.BLL.DTO.Request.Logging;
using Obdenix.HUB.BLL.DTO.Response.Logging;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Web.Common.DTO;

using Serilog;

namespace Obdenix.HUB.BLL.Services;

public class LoggingService : ILoggingService
{
    private readonly IObdenixHUBDatabase _obdenixDatabase;

    public LoggingService(IObdenixHUBDatabase obdenixDatabase)
    {
        _obdenixDatabase = obdenixDatabase;
    }


    public async Task<ResponseResult> GetLogs(GetLogsRequest getLogsParams)
    {
        try
        {
            var logResponse = new LogResponse();

            var logEntries = await LogHelper.GetLogEntriesAsync(getLogsParams.Period);
            var companyIds = logEntries.Where(p => p.CompanyID > 0).Select(p => p.CompanyID).Distinct().ToList();
            var userIds = logEntries.Where(p => p.UserID > 0).Select(p => p.UserID).Distinct().ToList();

            // LevelName repeats the numeric Level as the enum member's name, so the response
            // carries both forms.
            logResponse.Logs = logEntries.Select(p => new FileLogEntryModel
            {
                Created = p.Created,
                Level = p.Level,
                Message = p.Message,
                LevelName = p.Level.ToString()
            }).ToList();
            // Uses the server's local clock, not UTC, formatted as year-month-day and 24-hour
            // hour:minute.
            logResponse.TimeOnServer = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

            return new ResponseResult<LogResponse>(null, null, logResponse);

        }
        catch (Exception exc)
        {
            Log.Error(exc, exc.Message);

            return new ResponseResult(ResourcesHelper.GetValue("LoggingControllerHandler_AnErrorOccurredWhileTryingToRetrieveTheLogs"));
        }
    }

    public async Task<ResponseResult> ClearAllLogs()
    {
        try
        {
            await LogHelper.DeleteAllLogFilesAsync();

            return new ResponseResult<bool>(null, null, true);
        }
        catch (Exception exc)
        {
            Log.Error(exc, exc.Message);

            return new ResponseResult(ResourcesHelper.GetValue("LoggingControllerHandler_AnErrorOccurredWhileTryingToClearAllLogs"));
        }
    }
}
