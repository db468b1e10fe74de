/*
 * Exports a box's logs as a CSV stream, builds a snapshot of its hardware usage for charts, and
 * reads its license. The log export looks up the box in the database, pulls its logs through the
 * box connection and writes them out one line per entry. The chart data reads the in-memory boxes
 * pool and does not contact the box. The license lookup queries box properties and box info
 * through the connection, and it can reuse results from a dictionary the caller passes in. Export
 * errors are logged and rethrown, while chart errors are logged and returned as an error result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.Services;

public abstract partial class BoxBaseService
{
    public async Task<Stream> ExportBoxLogsAsync(BoxExportLogsRequest boxBaseParams)
    {
        try
        {
            // An unknown box id leaves box null and falls through to the exception below, which
            // the catch block logs and rethrows.
            var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxBaseParams.BoxID);

            if (box != null)
            {
                // The connection info combines the box record with the current session user's
                // group entry for it. ExportAll overrides the requested period with
                // ELogPeriod.All.
                var result =
                    await ObdenixBoxConnection.LoadLogsFromAllEndpointsAsync(
                        new BoxConnectionInfo(box, await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxBaseParams.BoxID, Session.UserID)),
                        boxBaseParams.ExportAll ? ELogPeriod.All : boxBaseParams.Period);

                // When ExportAll is set the level filter is ignored and every entry from the ALL
                // period is exported; otherwise only entries of the requested levels are kept.
                var boxLogs = boxBaseParams.ExportAll
                    ? result.Item1.Data
                    : result.Item1.Data.Where(p => boxBaseParams.Levels?.Contains(p.Level) ?? true);

                var logCsvBuilder = new StringBuilder();

                // Entries are written newest first. Each line is Level, Created, Source and
                // Message joined by commas in that order.
                foreach (var logEntryModel in boxLogs.OrderByDescending(p => p.Created).ToList())
                {
                    logCsvBuilder.AppendLine(logEntryModel.Level + "," + logEntryModel.Created + "," + logEntryModel.Source + "," +
                                             logEntryModel.Message);
                }

                await using var ms = new MemoryStream();
                // Disposing the writer also closes ms, so the text is copied into a second stream
                // that outlives this block and belongs to the caller.
                await using (var writer = new StreamWriter(ms))
                {
                    await writer.WriteAsync(logCsvBuilder.ToString());
                    await writer.FlushAsync();
                    // Rewinding is needed because the flush leaves ms at its end, and CopyToAsync
                    // would otherwise copy nothing.
                    ms.Position = 0;
                    var resultStream = new MemoryStream();
                    await ms.CopyToAsync(resultStream);
                    // The returned stream starts at position 0, so the caller can read it without
                    // seeking.
                    resultStream.Position = 0;

                    return resultStream;
                }
            }

            throw new Exception(ResourcesHelper.GetValue("BoxBaseControllerHandler_ErrorExportingBoxLogS"));
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            throw;
        }
    }

    public async Task<ResponseResult> GetBoxChartDataAsync(int boxId)
    {
        try
        {
            var responseData = new BoxChartDataResponse();

            // A box missing from the pool, or one that has not reported usage yet, produces an
            // error result instead of empty chart values.
            if (!ObdenixBoxesPool.Boxes.ContainsKey(boxId) || ObdenixBoxesPool.Boxes[boxId].BoxHardwareUsage == null)
            {
                throw new Exception(ResourcesHelper.GetValue("BoxBaseControllerHandler_NoChartDataAvailable"));
            }

            var retrievedTime = ObdenixBoxesPool.Boxes[boxId].BoxHardwareUsage.UsageRetrievedTime;
            var cpuUsage = ObdenixBoxesPool.Boxes[boxId].BoxHardwareUsage.UsedCpuInPercent;
            var networkSendInternet = ObdenixBoxesPool.Boxes[boxId].BoxHardwareUsage.SendKbpsInternet;
            var networkReceivedInternet = ObdenixBoxesPool.Boxes[boxId].BoxHardwareUsage.ReceivedKbpsInternet;
            var networkSendWiFi = ObdenixBoxesPool.Boxes[boxId].BoxHardwareUsage.SendKbpsWiFi;
            var networkReceivedWiFi = ObdenixBoxesPool.Boxes[boxId].BoxHardwareUsage.ReceivedKbpsWiFi;
            // RAM figures are converted from MB to GB by dividing by 1024, so 2048 MB becomes 2.
            var memoryUsage = ObdenixBoxesPool.Boxes[boxId].BoxHardwareUsage.UsedRamMemoryInMb / 1024.00f;
            var totalMemoryUsage = ObdenixBoxesPool.Boxes[boxId].BoxHardwareUsage.TotalRamMemoryInMb / 1024.00f;

            // The time is converted to UTC and sent as seconds since the Unix epoch
            var constantTime = retrievedTime.ToUniversalTime() -
                               new DateTime(1970, 1, 1);
            // The cast truncates fractional seconds, so 1.9 seconds past the epoch is sent as "1".
            responseData.Time = ((long)(constantTime.TotalMilliseconds / 1000)).ToString();
            // The en-US culture makes every value use '.' as the decimal separator, whatever
            // culture the server runs under.
            responseData.CPU = cpuUsage.ToString(new CultureInfo("en-US"));
            responseData.Memory = memoryUsage.ToString(new CultureInfo("en-US"));
            responseData.TotalMemory = totalMemoryUsage.ToString(new CultureInfo("en-US"));
            responseData.NetworkSendKbpsInternet = networkSendInternet.ToString(new CultureInfo("en-US"));
            responseData.NetworkReceivedKbpsInternet = networkReceivedInternet.ToString(new CultureInfo("en-US"));
            responseData.NetworkSendKbpsWiFi = networkSendWiFi.ToString(new CultureInfo("en-US"));
            responseData.NetworkReceivedKbpsWiFi = networkReceivedWiFi.ToString(new CultureInfo("en-US"));

            return new ResponseResult<BoxChartDataResponse>(data: responseData);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            // Only the exception message is returned to the caller, as the single entry in the
            // errors list.
            return new ResponseResult(errors: new List<string>() { ex.Message });
        }
    }
    
    /// <summary>
    /// Gets the license of a box. Returns null if the information could not be retrieved.
    /// </summary>
    public async Task<BoxLicenseInfo?> GetBoxLicenseAsync(BoxConnectionInfo? boxConnectionInfo, 
        Dictionary<string, BoxLicenseInfo>? licenseCache)
    {
        // The cache key is the string form of the connection info. With a null connection info the
        // cache is skipped entirely.
        var cacheKey = boxConnectionInfo?.ToString();

        if (licenseCache != null &&
            cacheKey != null &&
            licenseCache.TryGetValue(cacheKey, out var cacheResult))
        {
            return cacheResult;
        }
                
        var boxPropertiesResult = await ObdenixBoxConnection.GetBoxPropertiesAsync(boxConnectionInfo!);
        // The property name must match "License" exactly, case included. When it is absent the
        // method returns null and caches nothing.
        var license = boxPropertiesResult?.Data?.FirstOrDefault(p => p.Name == "License")?.Value;

        if (license == null)
        {
            return null;
        }
        var boxDescriptionResult = await ObdenixBoxConnection.GetBoxInfoAsync(boxConnectionInfo!);

        if (boxDescriptionResult?.Data == null)
        {
            return null;
        }
                
        var boxId = boxDescriptionResult.Data.BoxId;
                
        if (string.IsNullOrWhiteSpace(boxId))
        {
            // A blank BoxId from the box info falls back to a "BoxId" property matched without
            // regard to case.
            boxId = boxPropertiesResult!.Data!.FirstOrDefault(p =>
                p.Name.Equals("BoxId", StringComparison.OrdinalIgnoreCase))?.Value;
        }

        // The device id falls back further to the host name when both BoxId sources are blank.
        var licenseHelper = new BoxLicenseInfo()
        {
            License = LicenseHelper.GetLicense(
                boxDescriptionResult.Data.PhysicalAddresses, boxDescriptionResult.Data.RuntimeVersion, license),
            DeviceId = string.IsNullOrWhiteSpace(boxId) ? boxDescriptionResult.Data.HostName : boxId
        };

        if (licenseCache != null && cacheKey != null)
        {
            // Only successful lookups are cached, so a later call retries any box whose lookup
            // returned null.
            licenseCache[cacheKey] = licenseHelper;
        }

        return licenseHelper;
    }
}
