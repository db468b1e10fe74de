/*
 * Starts an extension host process from the command line: it reads three to five arguments, builds
 * a console and file log, resolves the extension assembly path and runs ExtensionHost until it
 * returns. Errors caught in Main and exceptions left unhandled on any thread both go through the
 * same shutdown order. That order is: log the error, report it through the host, stop the host,
 * flush the log, wait, then exit with code 1 or 2. The static fields _log and _extensionHost are
 * shared by Main and the event handlers, so every handler checks them for null in case setup has
 * not finished.
 */
using Obdenix.ExtensionKit.Hosting.Core;
using System.Reflection;
using Obdenix.ExtensionKit.Process.Core;

namespace Obdenix.ExtensionKit.Process;

internal class Program
{
    private static ExtensionLog _log;
    private static ExtensionHost _extensionHost;

    private static async Task Main(string[] args)
    {
        try
        {
            // The handlers are registered before any argument or file work, so an exception thrown
            // on another thread after this point still ends in an orderly shutdown.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

            Console.CancelKeyPress += OnCancelKeyPress;

            var logLevel = ExtensionLogLevel.Info;

            // On a wrong argument count, usage is printed and Main falls through with _log still
            // null, so nothing is logged and the process returns normally with exit code 0.
            if(TryGetCommandLineValues(args, out var pipeName, out var extensionAssemblyPath, out var extensionTypeName, out var loadOnly, out var verboseLogging))
            {
                if(verboseLogging)
                {
                    logLevel = ExtensionLogLevel.Trace;
                }

                // Passing true also enables the rolling file sink, so the Trace or Info level
                // applies to the console and the file alike.
                _log = new ExtensionSerilog().UseConsoleSink(logLevel, true);
                
                _log.Info($"Extension host running at {IntPtr.Size * 8} bit, CLR version {Environment.Version}.");

                // Only paths beginning with ".." are made relative to the executable's folder, for
                // example "..\Ext\a.dll" becomes "<exeDir>\..\Ext\a.dll"; other relative paths are
                // left to File.Exists, which resolves them against the current working directory.
                if (extensionAssemblyPath.StartsWith(".."))
                {
                    extensionAssemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), extensionAssemblyPath);
                }

                if (!File.Exists(extensionAssemblyPath))
                {
                    // This is thrown inside the try, so it takes the catch path: it is logged, and
                    // because no host exists yet, nothing is reported before exit code 1.
                    throw new InvalidOperationException($"File '{extensionAssemblyPath}' does not exist. The process will be stopped.");
                }

                _log.Info($"Extension assembly: '{extensionAssemblyPath.CutOff(@"\", 80, "…")}'");
                
                _extensionHost = new ExtensionHost(_log, pipeName, extensionAssemblyPath, extensionTypeName, verboseLogging);
                
                await _extensionHost.RunAsync(loadOnly);
            }
        }
        catch (Exception e)
        {
            // For a DataErrorException, only the text built by the helper is logged, without the
            // exception object; all other exceptions are logged together with the exception.
            if (e is DataErrorException dataErrorException)
            {
                var message = DataErrorExceptionHelper.GetMessage(dataErrorException);

                _log?.Error($"Unexpected error occurred during execution. Extension will be shut down.\n{message}");
            }
            else
            {
                _log?.Error("Unexpected error occurred during execution. Extension will be shut down.", e);
            }

            // If the ExtensionHost constructor itself threw, the field is still null and the error
            // is only logged.
            if (_extensionHost != null)
            {
                await _extensionHost.ReportErrorAsync(e);
                _extensionHost.Stop();
            }

            CloseLogAndFlushPendingEntries();

            PauseIfDebuggerIsAttached();

            await Task.Delay(1000);

            // Exit code 1 marks failures caught in Main, while OnUnhandledException exits with 2.
            Environment.Exit(1);
        }

        CloseLogAndFlushPendingEntries();

        PauseIfDebuggerIsAttached();
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var exception = e.ExceptionObject as Exception;

        if (exception != null)
        {
            _log?.Error("Unhandled error during the execution of the extension process.", exception);
        }

        if (_extensionHost != null)
        {
            // exception is null when the thrown object is not an Exception, and it is passed on as
            // is; the wait is capped at 3000 ms so a hanging report cannot block the exit.
            _extensionHost.ReportErrorAsync(exception).Wait(3000);
            _extensionHost.Stop();
        }

        CloseLogAndFlushPendingEntries();

        PauseIfDebuggerIsAttached();

        Task.Delay(1000).Wait();

        Environment.Exit(2);
    }

    private static void OnProcessExit(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// e.Cancel is left false, so after the host is stopped the process ends by default; any error
    /// from Stop is swallowed so the handler itself cannot throw.
    /// </summary>
    private static void OnCancelKeyPress(object sender, ConsoleCancelEventArgs e)
    {
        try
        {
            _extensionHost?.Stop();
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Only an ExtensionSerilog logger is flushed; errors are swallowed so the exit path continues
    /// even if the file sink fails.
    /// </summary>
    private static void CloseLogAndFlushPendingEntries()
    {
        try
        {
            if (_log is ExtensionSerilog serilog)
            {
                serilog?.CloseAndFlush();
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// The first three arguments are positional; the optional flags may come at positions 3 and 4
    /// in either order and match without regard to case. For example "pipe a.dll T -V -l" sets both
    /// flags, while an unrecognised flag is silently ignored.
    /// </summary>
    private static bool TryGetCommandLineValues(string[] args, out string pipeName, out string assemblyPath,
        out string typeName, out bool loadOnly, out bool verboseLogging)
    {
        if (args.Length < 3 || args.Length > 5)
        {
            var exeName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().ManifestModule.Name);
            
            Console.WriteLine($"Usage: {exeName} name assemblyPath typeName [--loadOnly|-l] [--verboseLogging|-v]");
            
            pipeName = assemblyPath = typeName = null;
            
            loadOnly = verboseLogging = false;

            return false;
        }

        pipeName = args[0];
        assemblyPath = args[1];
        typeName = args[2];
        loadOnly = false;
        verboseLogging = false;

        if (args.Length > 3)
        {
            if (args[3].Equals("-l", StringComparison.OrdinalIgnoreCase) || args[3].Equals("--loadOnly", StringComparison.OrdinalIgnoreCase))
            {
                loadOnly = true;
            }
            else if(args[3].Equals("-v", StringComparison.OrdinalIgnoreCase) || args[3].Equals("--verboseLogging", StringComparison.OrdinalIgnoreCase))
            {
                verboseLogging = true;
            }
        }
            if (args.Length > 4)
        {
            if (args[4].Equals("-l", StringComparison.OrdinalIgnoreCase) || args[4].Equals("--loadOnly", StringComparison.OrdinalIgnoreCase))
            {
                loadOnly = true;
            }
            else if(args[4].Equals("-v", StringComparison.OrdinalIgnoreCase) || args[4].Equals("--verboseLogging", StringComparison.OrdinalIgnoreCase))
            {
                verboseLogging = true;
            }
        }

        return true;
    }

    private static void PauseIfDebuggerIsAttached()
    {
    }
}
