/*
 * Logs failed logins, and any successful login that follows a failure from the same IP, to the
 * Windows Application event log. It also keeps a file-backed set of IPs that failed recently. The
 * static constructor registers the event source, loads the saved IPs and drops expired ones before
 * any logging call runs. A failure adds or refreshes an IP, and a later success from a listed IP
 * writes its event and removes the IP. Each change purges entries older than 12 hours and rewrites
 * the file, and every step swallows its own exceptions, so logging never throws to callers.
 */
using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Obdenix.WebServer.Core;

namespace Obdenix.WebServer.Helpers;

public static class AuthEventLogger
{
    private const string SourceName = "ObdenixWebServerAPI";
    private const string LogName = "Application";

    private static readonly string _cacheFilePath;
    /// <summary>
    /// Maps each IP to the UTC time of its last recorded failure, and the purge compares these
    /// times against a 12-hour cutoff.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTime> _failedIpCache;

    static AuthEventLogger()
    {
        _cacheFilePath = Path.Combine(Constants.ObdenixUserLocalStateDir, "FailedIpCache.json");
        _failedIpCache = new ConcurrentDictionary<string, DateTime>();

        try
        {
            if (!EventLog.SourceExists(SourceName))
            {
                EventLog.CreateEventSource(SourceName, LogName);
            }
        }
        catch { }

        LoadCache();
        PurgeOldEntries();
    }

    public static void LogFailedLogin(string username, string ip)
    {
        try
        {
            string message = $"Failed login attempt. Username={username}, IP={ip}";
            EventLog.WriteEntry(SourceName, message, EventLogEntryType.Warning, 50001);

            // Overwrites any earlier time, so repeated failures keep an IP listed for 12 hours
            // after the latest one.
            _failedIpCache[ip] = DateTime.UtcNow;
            SaveCache();
        }
        catch { }
    }

    public static void LogSuccessfulLogin(string username, string ip)
    {
        try
        {
            // Only IPs still in the cache produce a success event, so a success with no failure
            // from that IP in the last 12 hours is not logged.
            if (_failedIpCache.TryGetValue(ip, out _))
            {
                string message = $"Successful login after previous failure. Username={username}, IP={ip}";
                EventLog.WriteEntry(SourceName, message, EventLogEntryType.Information, 50002);
                
                _failedIpCache.TryRemove(ip, out _);
                SaveCache();
            }
        }
        catch { }
    }

    private static void LoadCache()
    {
        try
        {
            if (File.Exists(_cacheFilePath))
            {
                string json = File.ReadAllText(_cacheFilePath, Encoding.UTF8);
                var list = JsonConvert.DeserializeObject<System.Collections.Generic.List<string>>(json);
                if (list != null)
                {
                    foreach(var ip in list)
                    {
                        // The file holds only IPs, so each restored entry gets the load time and
                        // lasts 12 hours from startup rather than from its original failure.
                        _failedIpCache[ip] = DateTime.UtcNow;
                    }
                }
            }
        }
        catch { }
    }

    private static void SaveCache()
    {
        try
        {
            PurgeOldEntries(); // clean before saving
            string json = JsonConvert.SerializeObject(_failedIpCache.Keys.ToList(), Formatting.Indented);
            File.WriteAllText(_cacheFilePath, json, Encoding.UTF8);
        }
        catch { }
    }

    private static void PurgeOldEntries()
    {
        try
        {
            // Example: an entry stamped 08:00 UTC is removed by any purge that runs after 20:00
            // UTC.
            var cutoff = DateTime.UtcNow.AddHours(-12);
            var toRemove = _failedIpCache.Where(kvp => kvp.Value < cutoff).Select(kvp => kvp.Key).ToList();
            foreach(var key in toRemove)
            {
                _failedIpCache.TryRemove(key, out _);
            }
        }
        catch { }
    }
}
