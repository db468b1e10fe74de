using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace ERPConnect
{
  /// <summary>
  /// Global settings for ERPConnect.
  /// </summary>
  public static class Global
  {
    private static readonly object logLock = new object();

    /// <summary>
    /// Hex process id with 8 digits. For example, process 4660 becomes "00001234". It keeps log
    /// names from different processes apart.
    /// </summary>
    private static readonly string processId = GetProcessId();

    private static int logCount = 0;
    private static object countLock = new object();

    private static string GetProcessId()
    {
      using (Process p = Process.GetCurrentProcess())
      {
        int iid = p.Id;
        return iid.ToString("X8", CultureInfo.InvariantCulture);
      }
    }

    internal static string GetLogPrefix()
    {
      lock (countLock)
      {
        // A two-digit counter keeps names unique within one millisecond. It wraps after 99, so a
        // 101st log in the same millisecond repeats a name.
        string logPrefix =
          DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss.fff'Z'")
          + "_" + logCount.ToString("D2") + "_" + processId;
        logCount = (logCount + 1) % 100;
        return logPrefix;
      }
    }

    internal static void AppendLogEntry(string message, string directory)
    {
      if (String.IsNullOrEmpty(directory)) { return; }

      // The lock serialises appends within this process only. Other processes write to their own
      // files, because the file name includes the process id.
      lock (logLock)
      {
        string logFile = "ERPConnect" + processId + ".log";
        string logPath = Path.Combine(directory, logFile);
        string messageLine =
          DateTime.UtcNow.ToString(
            "'['yyyyMMdd'T'HHmmss.fff'Z]'", CultureInfo.InvariantCulture)
          + message + Environment.NewLine;
        File.AppendAllText(logPath, messageLine);
      }
    }

    private static string loadedSncLibrary;

    /// <summary>
    /// A native SNC library cannot be unloaded, so once one is loaded, any request for a different
    /// path throws. An empty value on either side skips the check.
    /// </summary>
    internal static void CheckIfSncLibraryMatches(in string newSncLibrary)
    {
      if (String.IsNullOrEmpty(loadedSncLibrary)) { return; }

      if (String.IsNullOrEmpty(newSncLibrary)) { return; }

      // Paths are compared ignoring case, so two spellings of one path that differ only in case
      // count as a match.
      if (!loadedSncLibrary.Equals(newSncLibrary, StringComparison.OrdinalIgnoreCase))
      {
        throw new ERPException(
          "SNC library '" + loadedSncLibrary + "' has already been loaded and cannot be unloaded."
          + " Please restart the process to load a different SNC library.");
      }
    }

    internal static void SetSncLibraryIfLoaded(in string libraryPath)
    {
      if (string.IsNullOrEmpty(libraryPath)) { return; }
      if (!string.IsNullOrEmpty(loadedSncLibrary)) { return; }
      // The library is recorded only if it really appears among the modules loaded in this
      // process. The first recorded path is kept from then on.
      using (Process process = Process.GetCurrentProcess())
      {
        foreach (ProcessModule module in process.Modules)
        {
          string moduleFile = module.FileName;
          if (moduleFile.Equals(libraryPath, StringComparison.OrdinalIgnoreCase))
          {
            loadedSncLibrary = moduleFile;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Changes the amount of time to wait for a connection to open via the global
    /// CPIC connect timeout environment variable setting. The change is in effect
    /// immediately for newly opened CPIC connections.
    /// </summary>
    /// <seealso cref="RFCConnectionParameter.CpicConnectTimeoutSeconds"/>
    /// <seealso href="https://support.sap.com/en/product/connectors/msnet.html">
    /// "Having configured CPIC_CONNECT_TIMEOUT in the environment variable, .NET RFC API will automatically detect the variable and use the value."
    /// </seealso>
    /// <param name="milliseconds">Timeout in milliseconds</param>
    public static void SetCpicConnectTimeout(in ushort milliseconds)
    {
      // Changing the environment variable affects the whole process, including connections opened
      // by other code.
      // The variable is read in seconds, so the value is rounded up to whole seconds.
      int seconds = (milliseconds + 999) / 1000;
      Environment.SetEnvironmentVariable("CPIC_CONNECT_TIMEOUT", seconds.ToString(CultureInfo.InvariantCulture));
    }
  }
}
