using Obdenix.ExtensionKit.Hosting.Core;
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Obdenix.ExtensionKit.Process.Core
{
    /// <summary>
    /// Provides the basic implementation to communicate with the host application.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class LoggingService : ServiceBase, ILoggingService
    {
        #region Main
        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingService"/> class.		
        /// </summary>
        /// <param name="log">An instance that implements the logging interface, so that further processing can be passed to this.</param>
        /// <param name="completionSource">The TaskCompletionSource of the manager who instantiated this object.</param>
        /// <param name="pipe">Instance of the backchannel pipe to the host application.</param>
        public LoggingService(ILoggingService log, TaskCompletionSource completionSource, ExtensionPipeClient pipe) : base(log, completionSource, pipe) { }
        #endregion

        #region ILoggingService Implementations
        /// <inheritdoc />
        public void Verbose(string message) => WriteMessage(ExtensionLogLevel.Verbose, message);

        /// <inheritdoc />
        public void Info(string message) => WriteMessage(ExtensionLogLevel.Info, message);

        /// <inheritdoc />
        public void Warning(string message) => WriteMessage(ExtensionLogLevel.Warning, message);

        /// <inheritdoc />
        public void Warning(string message, Exception exception) => WriteMessage(ExtensionLogLevel.Warning, message + ". " + exception.Message);

        /// <inheritdoc />
        public void Error(string message) => WriteMessage(ExtensionLogLevel.Error, message);

        /// <inheritdoc />
        public void Error(string message, Exception exception) => WriteMessage(ExtensionLogLevel.Error, message + ". " + exception.Message);

        /// <inheritdoc />
        public void Critical(string message) => WriteMessage(ExtensionLogLevel.Critical, message);

        /// <inheritdoc />
        public void Critical(string message, Exception exception) => WriteMessage(ExtensionLogLevel.Critical, message + ". " + exception.Message);

        /// <summary>
        /// Single path for all levels. Nothing is written after the session's completion source has
        /// completed. When the pipe is connected the message goes only to the host, otherwise only
        /// to the local logger. Exception overloads pass just "message. exception.Message", so
        /// stack traces and inner exceptions are not forwarded.
        /// </summary>
        private void WriteMessage(ExtensionLogLevel level, string message)
        {
            //only allow this, when our sessions are still operational.
            if (CanExecuteAction)
            {
                //First try if the connection is working. If yes, send the log messages to the Host APP
                if (CanSendToHostApp)
                {
                    //send to host app
                    //we wait for 5 seconds maximum, after that we bail out.
                    Pipe.SendLogItemAsync(level, message, 30000).Wait(5000);
                    // Returning here keeps a message from reaching both targets. The local logger
                    // is not used as a fallback even when Wait times out after 5 seconds, in which
                    // case the send task keeps running unobserved. A faulted send surfaces from
                    // Wait as an AggregateException to the caller.
                    return;
                }

                //still here? then we don't have a connection to the Host APP. Pass the message to the local logger, if there is one.
                switch (level)
                {
                    // Log may be null, in which case the message is silently dropped while the
                    // pipe is disconnected.
                    case ExtensionLogLevel.Verbose:
                        Log?.Verbose(message);
                        break;
                    case ExtensionLogLevel.Info:
                        Log?.Info(message);
                        break;
                    case ExtensionLogLevel.Warning:
                        Log?.Warning(message);
                        break;
                    case ExtensionLogLevel.Error:
                        Log?.Error(message);
                        break;
                    case ExtensionLogLevel.Critical:
                        Log?.Critical(message);
                        break;
                    // Levels not listed above are dropped without notice.
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
