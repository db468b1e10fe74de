/*
 * Keeps one primary process per install path and Windows session, and lets later processes pass a
 * file path to it. TryBecomePrimary must run first: it sets the pipe name and the named mutex that
 * the other members depend on. A secondary process then calls TryForwardFileToPrimary, and the
 * primary calls StartListening. StartListening runs a background loop that accepts one line per
 * pipe connection and hands it to a callback. Stop cancels that loop and releases the mutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Core.SingleInstance
{
    internal static class SingleInstanceManager
    {
        private static Mutex _mutex;
        /// <summary>
        /// Created by StartListening and cancelled by Stop to end the listen loop.
        /// </summary>
        private static CancellationTokenSource _cts;
        /// <summary>
        /// Null until TryBecomePrimary runs, and both forwarding and listening refuse to work
        /// without it.
        /// </summary>
        private static string _pipeName;
        /// <summary>
        /// Blocks a second listener. Stop does not reset it, so listening starts at most once per
        /// process.
        /// </summary>
        private static bool _listening;

        /// <summary>
        /// Liefert true, wenn diese Instanz die erste (Primary) ist.
        /// </summary>
        public static bool IsPrimaryInstance { get; private set; }

        /// <summary>
        /// Versucht, Primary-Instanz zu werden. Gibt true zurück, wenn diese Instanz die erste ist.
        /// </summary>
        public static bool TryBecomePrimary()
        {
            try
            {
                var key = ComputeInstallKey();
                // The session id in the pipe name keeps processes of different user sessions
                // apart.
                _pipeName = $"Obdenix.Designer.SingleInstance.{key}.{Process.GetCurrentProcess().SessionId}";

                var mutexName = $@"Local\Obdenix.Designer.SingleInstance.{key}";
                // The "Local\" prefix scopes the mutex to the session. Ownership is requested at
                // creation and is only granted when createdNew is true.
                _mutex = new Mutex(true, mutexName, out bool createdNew);
                IsPrimaryInstance = createdNew;
                return createdNew;
            }
            catch (Exception ex)
            {
                Helpers.LogHelper.Error(ex);
                // Im Zweifel lieber nicht brechen: dann startet wie bisher der erste Prozess weiter.
                IsPrimaryInstance = true;
                return true;
            }
        }

        /// <summary>
        /// Sendet den Dateipfad an die bereits laufende Primary-Instanz.
        /// Gibt true zurück, wenn Forward erfolgreich war.
        /// </summary>
        public static bool TryForwardFileToPrimary(string filePath)
        {
            if (string.IsNullOrWhiteSpace(_pipeName) || string.IsNullOrWhiteSpace(filePath))
                return false;

            try
            {
                using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
                {
                    // Waits at most 3000 ms. A TimeoutException is caught below and reported as
                    // false.
                    client.Connect(3000);
                    using (var writer = new StreamWriter(client) { AutoFlush = true })
                    {
                        // The server reads a single line, so the path must not contain a line
                        // break. AutoFlush sends the text before the pipe is disposed.
                        writer.WriteLine(filePath);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Helpers.LogHelper.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Startet einen Listener in der Primary-Instanz. Eingehende Pfade werden über den Callback geliefert.
        /// </summary>
        public static void StartListening(Action<string> onFileReceived)
        {
            if (_listening || !IsPrimaryInstance || string.IsNullOrWhiteSpace(_pipeName) || onFileReceived == null)
                return;

            _listening = true;
            _cts = new CancellationTokenSource();

            // The loop runs on a thread-pool thread, so onFileReceived is invoked there and not on
            // the UI thread.
            _ = Task.Run(() => ListenLoopAsync(onFileReceived, _cts.Token));
        }

        private static async Task ListenLoopAsync(Action<string> onFileReceived, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Only one server instance exists at a time, and a new one is created for each
                    // connection. A client that connects between iterations waits within its own
                    // timeout.
                    using (var server = new NamedPipeServerStream(
                        _pipeName,
                        PipeDirection.In,
                        maxNumberOfServerInstances: 1,
                        transmissionMode: PipeTransmissionMode.Byte,
                        options: PipeOptions.Asynchronous))
                    {
                        // Cancelling the token ends the wait with OperationCanceledException,
                        // which leaves the loop.
                        await server.WaitForConnectionAsync(token).ConfigureAwait(false);

                        using (var reader = new StreamReader(server))
                        {
                            var message = await reader.ReadLineAsync().ConfigureAwait(false);
                            if (!string.IsNullOrWhiteSpace(message))
                            {
                                // An exception thrown by the callback is caught below, logged, and
                                // the loop continues.
                                onFileReceived(message);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Helpers.LogHelper.Error(ex);
                }
            }
        }

        /// <summary>
        /// Gibt Ressourcen frei (optional). Die OS-Sperren würden bei Prozessende ohnehin freigegeben.
        /// </summary>
        public static void Stop()
        {
            try { _cts?.Cancel(); } catch (Exception ex){
                Helpers.LogHelper.Error(ex);
            }

            try
            {
                // Mutex ownership is tied to the thread, so the release only succeeds on the
                // thread that called TryBecomePrimary; other threads throw and the error is
                // logged.
                if (_mutex != null && IsPrimaryInstance)
                {
                    _mutex.ReleaseMutex();
                }
            }
            catch (Exception ex)
            {
                Helpers.LogHelper.Error(ex);
            }

            try { _mutex?.Dispose(); } catch (Exception ex){
                Helpers.LogHelper.Error(ex);
            }
        }

        public static string GetPackageFilePathFromArgs()
        {
            try
            {
                // Skips the executable path and returns the first argument ending in .pbmx or
                // .pbfx, ignoring case, or null if there is none.
                return Environment.GetCommandLineArgs()
                    .Skip(1)
                    .FirstOrDefault(a =>
                        a.EndsWith(".pbmx", StringComparison.OrdinalIgnoreCase) ||
                        a.EndsWith(".pbfx", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Helpers.LogHelper.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Erzeugt einen stabilen Schlüssel pro Installationspfad.
        /// Damit sind DEV/DOWN getrennt, Reinstall/Upgrade im selben Ordner bleibt gleich.
        /// </summary>
        private static string ComputeInstallKey()
        {
            // Falls back to Environment.ProcessPath, then to an empty string, in which case all
            // such processes share one key.
            var processPath = Process.GetCurrentProcess().MainModule?.FileName ?? Environment.ProcessPath ?? string.Empty;
            // Lowercasing maps paths that differ only in letter case to the same key.
            var normalized = processPath.ToLowerInvariant();

            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(normalized));
                // 8 Bytes reichen als Key (16 Hex-Zeichen)
                return Convert.ToHexString(hash, 0, 8);
            }
        }
    }
}
