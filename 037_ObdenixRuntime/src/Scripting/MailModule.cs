/*
 * Exposes a Lua `mail` module whose functions send e-mail either over SMTP or by posting JSON to
 * an HTTP mail relay. Each script-facing function picks a variant from its argument count, reads
 * the arguments as strings, and mostly hands the work to a background task. So the boolean the
 * script gets back usually means the send was started, not that it was delivered. The background
 * workers catch their own exceptions and report the outcome only through the log. Connection-based
 * variants look up a MailConnection by ID and delegate to MailHelper; relay variants first
 * validate the recipient, then build the request themselves.
 */
using MailBee.Security;
using MailBee.SmtpMail;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Scripting;
using Obdenix.Designer.Scripting;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Registered with MoonSharp under the `mail` namespace. Every public method marked as a module
    /// method becomes a Lua function with the given name, taking the raw execution context and
    /// arguments.
    /// </summary>
    [MoonSharpModule(Namespace = "mail")]
    public class MailModule
    {
        /// <summary>
        /// Runs when the module is registered and sets the MailBee license key process-wide, so it
        /// takes effect before any Smtp instance is created by the send paths below.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
            MailBee.Global.LicenseKey = "YOUR-MAILBEE-LICENSE-KEY";
        }

        /// <summary>
        /// Lua `send2` accepts three to six arguments but acts only on exactly four: connection ID,
        /// recipient, subject and body. Unlike the other entry points, it can raise errors into the
        /// script instead of always returning false.
        /// </summary>
        [MoonSharpModuleMethod(Name = "send2")]
        public static DynValue Send2(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var isInTryCatch = false;
            try
            {
                isInTryCatch = ErrorHelper.IsCalledInTryCatch(executionContext);

                // A count outside 3..6 becomes a script error when the caller is inside a
                // script-level try/catch, and otherwise is logged and answered with false.
                if (args.Count < 3 || args.Count > 6)
                {
                    if (isInTryCatch)
                    {
                        throw new ScriptRuntimeException("wrong number of arguments to 'send2'");
                    }

                    Log.Error("Wrong number of arguments to 'send'");
                    return DynValue.NewBoolean(false);
                }

                // Counts of 3, 5 or 6 pass the range check but reach the else branch and throw
                // NotSupportedException. The catch block then handles that exception like any
                // other failure.
                if (args.Count == 4)
                {
                    var connectionID = args.AsType(0, "send2", DataType.String).String;
                    var mailTo = args.AsType(1, "send2", DataType.String).String;
                    var subject = args.AsType(2, "send2", DataType.String).String;
                    var body = args.AsType(3, "send2", DataType.String).String;
                    Task.Run(() => SendMail(connectionID, mailTo, subject, body));
                }
                else
                {
                    throw new NotSupportedException();
                }
                
                // True only means the background send was queued. Problems inside SendMail, such
                // as an unknown connection ID, surface later in the log.
                return DynValue.NewBoolean(true);

            }
            catch (Exception exc)
            {
                ErrorHelper.IsCalledInTryCatch(executionContext);
                // The flag was captured before validation began, so errors from argument
                // conversion or unsupported counts are rethrown to a catching script. Otherwise
                // they are logged and reported as false.
                if (isInTryCatch)
                {
                    throw;
                }
                Log.Error(exc, "Unable to send mail.");
                return DynValue.NewBoolean(false);
            }
        }

        static bool SendMail2(string connectionID, string mailTo, string subject, string body)
        {
            RuntimeApplication.Current.CheckAccess(RA.ConnectionCollection);

            var connection = RuntimeApplication.Current.ConnectionCollection[connectionID] as MailConnection;
            if (connection == null)
            {
                throw new ScriptRuntimeException("No connection for the specified ID found.");
            }

            var smtp = new Smtp();
            SmtpServer server = String.IsNullOrEmpty(connection.Password) ? 
                new SmtpServer(connection.ServerSMTP) :
                new SmtpServer(connection.ServerSMTP, connection.UserName, CryptoBase.DecryptText(connection.Password));

            server.Port = connection.PortSMTP;
            server.SslMode = SslStartupMode.UseStartTls;
            smtp.SmtpServers.Add(server);
            smtp.From.Email = connection.UserName;
            smtp.To.Add(mailTo);
            smtp.Subject = subject;
            smtp.BodyHtmlText = body;
            smtp.Send();

            Log.Info("Mail successfully sent.");
            return true;
        }

        /// <summary>
        /// Lua `send` chooses its transport from the argument count. Three arguments go to the HTTP
        /// relay, four to a configured connection, five to an SMTP host with a sender but no
        /// password, and six to an SMTP host with a password. Errors never reach the script as
        /// exceptions.
        /// </summary>
        [MoonSharpModuleMethod(Name = "send")]
        public static DynValue Send(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                // Any other count is logged and returns false without throwing, even when the
                // script wraps the call in a try/catch.
                if (args.Count != 3 && args.Count != 4 && args.Count != 6 && args.Count != 5)
                {
                    Log.Error("Wrong number of arguments to 'send'");
                    return DynValue.NewBoolean(false);
                }
                // AsType raises a MoonSharp script error when an argument is not a string. The
                // catch below turns that into a logged false result.
                if (args.Count == 3)
                {
                    var mailTo = args.AsType(0, "send", DataType.String).String;
                    var subject = args.AsType(1, "send", DataType.String).String;
                    var body = args.AsType(2, "send", DataType.String).String;
                    // The call is not awaited, so this returns as soon as the task is queued.
                    // SendMailViaObdenixServer catches its own exceptions, so an unobserved task
                    // fault is not expected.
                    Task.Run(async () => SendMailViaObdenixServer(mailTo, subject, body));
                }
                else if (args.Count == 4)
                {
                    var connectionID = args.AsType(0, "send", DataType.String).String;
                    var mailTo = args.AsType(1, "send", DataType.String).String;
                    var subject = args.AsType(2, "send", DataType.String).String;
                    var body = args.AsType(3, "send", DataType.String).String;
                    Task.Run(async () => SendMail(connectionID, mailTo, subject, body));
                }
                else if (args.Count == 5)
                {
                    // The five-argument form passes the SMTP host and sender, but not a password.
                    // SendMailAsync then falls back to its empty-string default and connects
                    // without credentials.
                    var smtp = args.AsType(0, "send", DataType.String).String;
                    var user = args.AsType(1, "send", DataType.String).String;
                    var mailTo = args.AsType(2, "send", DataType.String).String;
                    var subject = args.AsType(3, "send", DataType.String).String;
                    var body = args.AsType(4, "send", DataType.String).String;
                    // SendMailAsync is not awaited, so this returns once the SMTP send has
                    // started. Its own catch logs any later failure.
                    SendMailAsync(smtp, mailTo, subject, body, user);
                }
                else if (args.Count == 6)
                {
                    // In the six-argument form the password is third, between the sender and the
                    // recipient. It is passed in plain text, unlike connection passwords.
                    var smtp = args.AsType(0, "send", DataType.String).String;
                    var user = args.AsType(1, "send", DataType.String).String;
                    var password = args.AsType(2, "send", DataType.String).String;
                    var mailTo = args.AsType(3, "send", DataType.String).String;
                    var subject = args.AsType(4, "send", DataType.String).String;
                    var body = args.AsType(5, "send", DataType.String).String;
                    SendMailAsync(smtp, mailTo, subject, body, user, password);
                }
                
                // Reached for every accepted count. In all four branches the actual send
                // completes, or fails, after this value has returned to the script.
                return DynValue.NewBoolean(true);
            }
            catch (Exception exc)
            {
                // Catches argument-type errors raised while reading arguments. Failures in the
                // queued sends happen on other threads and are never seen here.
                Log.Error(exc, "Unable to send mail.");
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Lua `sendwithattachment` takes a base64-encoded file plus its file name. Five arguments
        /// use the HTTP relay, and six put a connection ID first and send through that connection.
        /// </summary>
        [MoonSharpModuleMethod(Name = "sendwithattachment")]
        public static DynValue SendWithAttachment(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                // Only 5 or 6 arguments are accepted, and any other count is logged and returns
                // false.
                if (args.Count != 5 && args.Count != 6)
                {
                    Log.Error("Wrong number of arguments to 'sendwithattachment'");
                    return DynValue.NewBoolean(false);
                }
                if (args.Count == 5)
                {
                    var mailTo = args.AsType(0, "sendwithattachment", DataType.String).String;
                    var subject = args.AsType(1, "sendwithattachment", DataType.String).String;
                    var body = args.AsType(2, "sendwithattachment", DataType.String).String;
                    var base64Content = args.AsType(3, "sendwithattachment", DataType.String).String;
                    var fileName = args.AsType(4, "sendwithattachment", DataType.String).String;
                    // The attachment string is forwarded unchanged, so it must already be base64.
                    // No decoding or checking happens on this side.
                    Task.Run(() => SendMailViaObdenixServerWithAttachment(mailTo, subject, body, base64Content, fileName));
                }
                else if (args.Count == 6)
                {
                    var connectionID = args.AsType(0, "sendwithattachment", DataType.String).String;
                    var mailTo = args.AsType(1, "sendwithattachment", DataType.String).String;
                    var subject = args.AsType(2, "sendwithattachment", DataType.String).String;
                    var body = args.AsType(3, "sendwithattachment", DataType.String).String;
                    var base64Content = args.AsType(4, "sendwithattachment", DataType.String).String;
                    var fileName = args.AsType(5, "sendwithattachment", DataType.String).String;
                    // Same argument order as the relay form, shifted by one for the leading
                    // connection ID.
                    Task.Run(() => SendMailWithAttachment(connectionID, mailTo, subject, body, base64Content, fileName));
                }

                // True here again means only that the background task was scheduled.
                return DynValue.NewBoolean(true);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Unable to send mail with attachment.");
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Lua `sendwithscreenshot` takes no image argument. The screenshot is captured or supplied
        /// further down the chain, and the count chooses relay (3) or connection (4).
        /// </summary>
        [MoonSharpModuleMethod(Name = "sendwithscreenshot")]
        public static DynValue SendWithScreenshot(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                if (args.Count != 3 && args.Count != 4)
                {
                    Log.Error("Wrong number of arguments to 'sendwithscreenshot'");
                    return DynValue.NewBoolean(false);
                }
                if (args.Count == 3)
                {
                    var mailTo = args.AsType(0, "sendwithscreenshot", DataType.String).String;
                    var subject = args.AsType(1, "sendwithscreenshot", DataType.String).String;
                    var body = args.AsType(2, "sendwithscreenshot", DataType.String).String;
                    // No screenshot bytes are passed, so the worker's null default makes it
                    // capture the current screen as a PNG when the task runs, not when the script
                    // made the call.
                    Task.Run(async () => SendMailViaObdenixServerWithScreenshot(mailTo, subject, body));
                }
                else if (args.Count == 4)
                {
                    var connectionID = args.AsType(0, "sendwithscreenshot", DataType.String).String;
                    var mailTo = args.AsType(1, "sendwithscreenshot", DataType.String).String;
                    var subject = args.AsType(2, "sendwithscreenshot", DataType.String).String;
                    var body = args.AsType(3, "sendwithscreenshot", DataType.String).String;
                    // Only the connection-based path reaches MailHelper with a null screenshot.
                    // Whatever MailHelper does for null decides what is attached.
                    Task.Run(async () => SendMailWithScreenshot(connectionID, mailTo, subject, body));
                }

                return DynValue.NewBoolean(true);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Unable to send mail.");
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Mirrors sendwithscreenshot, but routes to the variants that place the image inside the
        /// message body instead of attaching it.
        /// </summary>
        [MoonSharpModuleMethod(Name = "sendwithscreenshotinbody")]
        public static DynValue SendWithScreenshotInBody(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                if (args.Count != 3 && args.Count != 4)
                {
                    Log.Error("Wrong number of arguments to 'sendwithscreenshotinbody'");
                    return DynValue.NewBoolean(false);
                }
                if (args.Count == 3)
                {
                    var mailTo = args.AsType(0, "sendwithscreenshotinbody", DataType.String).String;
                    var subject = args.AsType(1, "sendwithscreenshotinbody", DataType.String).String;
                    var body = args.AsType(2, "sendwithscreenshotinbody", DataType.String).String;
                    // As with the attachment form, the screenshot is taken in the background task,
                    // not at call time.
                    Task.Run(async () => SendMailViaObdenixServerWithScreenshotInBody(mailTo, subject, body));
                }
                else if (args.Count == 4)
                {
                    var connectionID = args.AsType(0, "sendwithscreenshotinbody", DataType.String).String;
                    var mailTo = args.AsType(1, "sendwithscreenshotinbody", DataType.String).String;
                    var subject = args.AsType(2, "sendwithscreenshotinbody", DataType.String).String;
                    var body = args.AsType(3, "sendwithscreenshotinbody", DataType.String).String;
                    Task.Run(async () => SendMailWithScreenshotInBody(connectionID, mailTo, subject, body));
                }

                return DynValue.NewBoolean(true);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Unable to send mail.");
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Background worker for connection-based sends. It resolves the connection ID, lets
        /// MailHelper build and send the message, and turns any exception into a logged false
        /// result.
        /// </summary>
        static DynValue SendMail(string connectionID, string mailTo, string subject, string body)
        {
            try
            {
                RuntimeApplication.Current.CheckAccess(RA.ConnectionCollection);

                // The `as` cast yields null both when the lookup finds nothing and when the ID
                // names a connection that is not a MailConnection. Both cases lead to the same
                // error below.
                var connection = RuntimeApplication.Current.ConnectionCollection[connectionID] as MailConnection;
                if (connection == null)
                {
                    throw new ScriptRuntimeException("No connection for the specified ID found.");
                }

                // The DynValue returned by MailHelper is passed back, but callers that start this
                // through Task.Run discard it.
                return MailHelper.SendMailUsingConnection(connection, mailTo, subject, body);
            }
            catch (Exception exc)
            {
                // The recipient is named in the log because the script that started this send has
                // already moved on and cannot see the error.
                Log.Error(exc, "Unable to send mail to " + mailTo);
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Same lookup-then-delegate pattern as SendMail, but it forwards optional screenshot bytes
        /// to MailHelper. It is public so other code can pass its own image bytes.
        /// </summary>
        public static DynValue SendMailWithScreenshot(string connectionID, string mailTo, string subject, string body, byte[] screenshot = null)
        {
            try
            {
                RuntimeApplication.Current.CheckAccess(RA.ConnectionCollection);

                var connection = RuntimeApplication.Current.ConnectionCollection[connectionID] as MailConnection;
                if (connection == null)
                {
                    throw new ScriptRuntimeException("No connection for the specified ID found.");
                }

                return MailHelper.SendMailWithScreenshotUsingConnection(connection, mailTo, subject, body, screenshot);

            }
            catch (Exception exc)
            {
                Log.Error(exc, "Unable to send mail.");
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Identical to SendMailWithScreenshot apart from the MailHelper method it calls, which
        /// embeds the image in the body.
        /// </summary>
        public static DynValue SendMailWithScreenshotInBody(string connectionID, string mailTo, string subject, string body, byte[] screenshot = null)
        {
            try
            {
                RuntimeApplication.Current.CheckAccess(RA.ConnectionCollection);

                var connection = RuntimeApplication.Current.ConnectionCollection[connectionID] as MailConnection;
                if (connection == null)
                {
                    throw new ScriptRuntimeException("No connection for the specified ID found.");
                }

                return MailHelper.SendMailWithScreenshotInBodyUsingConnection(connection, mailTo, subject, body, screenshot);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Unable to send mail to " + mailTo);
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Connection-based attachment sender. The base64 content and file name go to MailHelper
        /// unchanged after the same connection lookup as the other connection workers.
        /// </summary>
        static DynValue SendMailWithAttachment(string connectionID, string mailTo, string subject, string body, string base64Content, string fileName)
        {
            try
            {
                RuntimeApplication.Current.CheckAccess(RA.ConnectionCollection);

                var connection = RuntimeApplication.Current.ConnectionCollection[connectionID] as MailConnection;
                if (connection == null)
                {
                    throw new ScriptRuntimeException("No connection for the specified ID found.");
                }

                return MailHelper.SendMailWithAttachmentUsingConnection(connection, mailTo, subject, body, base64Content, fileName);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Unable to send mail with attachment to " + mailTo);
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Posts the message and a caller-supplied base64 attachment to the relay's image endpoint.
        /// Fields: recipient, subject, body, image and file name.
        /// </summary>
        static DynValue SendMailViaObdenixServerWithAttachment(string mailTo, string subject, string body, string base64Content, string fileName)
        {
            try
            {
                // Recipient validation runs before any HTTP work. An empty or malformed address
                // logs its own reason and returns false without contacting the relay.
                if (!IsRecipientValid(mailTo))
                {
                    return DynValue.NewBoolean(false);
                }

                var url = new Uri("https://mailrelay.example/mail_with_image");
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                // FileName is set only in this relay variant. The others leave it null, and
                // Newtonsoft's default null handling writes it as a JSON null.
                var json = new MiscFunctionSendMailRequest()
                {
                    Body = body,
                    Receiver = mailTo,
                    Subject = subject,
                    Image = base64Content,
                    FileName = fileName,
                };
                // The request body is the DTO serialized with its C# property names as JSON keys,
                // sent as UTF-8 application/json.
                request.Content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");
                // Blocking on Result is acceptable here because this method runs on a thread-pool
                // task, not the script thread. Network failures surface as an AggregateException,
                // which IsConnectionFailure unwraps.
                var result = client.SendAsync(request).Result;
                // A response that arrives with a non-2xx status is a rejection, not a connection
                // failure. It is logged with the status and any response text.
                if (!result.IsSuccessStatusCode)
                {
                    Log.Error(DescribeServerRejection(result, mailTo));
                    return DynValue.NewBoolean(false);
                }
                Log.Info("Mail with attachment successfully sent to " + mailTo);
                return DynValue.NewBoolean(true);
            }
            catch (Exception exc)
            {
                // The log wording separates could-not-reach-the-relay from other errors, based on
                // the exception chain.
                Log.Error(exc, DescribeSendFailure(exc, mailTo));
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Plain relay send with no image: validates the recipient, posts recipient, subject and
        /// body to the relay's mail endpoint, and logs the outcome.
        /// </summary>
        static DynValue SendMailViaObdenixServer(string mailTo, string subject, string body)
        {
            try
            {
                if (!IsRecipientValid(mailTo))
                {
                    return DynValue.NewBoolean(false);
                }

                var url = new Uri("https://mailrelay.example/mail");
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                var json = new MiscFunctionSendMailRequest()
                {
                    Body = body,
                    Receiver = mailTo,
                    Subject = subject,
                };
                request.Content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");
                var result = client.SendAsync(request).Result;
                if (!result.IsSuccessStatusCode)
                {
                    Log.Error(DescribeServerRejection(result, mailTo));
                    return DynValue.NewBoolean(false);
                }
                Log.Info("Mail successfully sent to " + mailTo);
                return DynValue.NewBoolean(true);
            }
            catch (Exception exc)
            {
                Log.Error(exc, DescribeSendFailure(exc, mailTo));
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Relay send with an image. Supplied bytes are base64-encoded; with none, a fresh PNG of
        /// the screen is captured. It is public so callers can hand in their own image.
        /// </summary>
        public static DynValue SendMailViaObdenixServerWithScreenshot(string mailTo, string subject, string body, byte[] screenshot = null)
        {
            try
            {
                if (!IsRecipientValid(mailTo))
                {
                    return DynValue.NewBoolean(false);
                }

                var url = new Uri("https://mailrelay.example/mail_with_image");
                var client = new HttpClient();
                // The access check comes before ScreenshotManager is touched, and runs even when
                // bytes are supplied and no capture happens.
                RuntimeApplication.Current.CheckAccess(RA.ScreenshotManager);
                string base64Scr = null;
                // A null array triggers a capture, while a non-null one, even zero-length, is
                // encoded as given. An empty array becomes an empty base64 string.
                if (screenshot == null)
                {
                    // The `using` declaration disposes the PNG stream at the end of this block,
                    // after ToArray has copied its bytes. Base64 turns every 3 bytes into 4
                    // characters, so a 300 KB PNG becomes about 400 KB of JSON text.
                    using var ms = RuntimeApplication.Current.ScreenshotManager.CreatePngScreenshot();
                    base64Scr = Convert.ToBase64String(ms.ToArray());
                }
                else
                {
                    base64Scr = Convert.ToBase64String(screenshot);
                }

                var request = new HttpRequestMessage(HttpMethod.Post, url);
                var json = new MiscFunctionSendMailRequest()
                {
                    Body = body,
                    Receiver = mailTo,
                    Subject = subject,
                    Image = base64Scr,
                };
                request.Content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");
                var result = client.SendAsync(request).Result;
                if (!result.IsSuccessStatusCode)
                {
                    Log.Error(DescribeServerRejection(result, mailTo));
                    return DynValue.NewBoolean(false);
                }
                Log.Info("Mail successfully sent to " + mailTo);
                return DynValue.NewBoolean(true);
            }
            catch (Exception exc)
            {
                Log.Error(exc, DescribeSendFailure(exc, mailTo));
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Same capture-or-encode logic as SendMailViaObdenixServerWithScreenshot. The only
        /// difference is the relay endpoint, which embeds the image in the body instead of
        /// attaching it.
        /// </summary>
        public static DynValue SendMailViaObdenixServerWithScreenshotInBody(string mailTo, string subject, string body, byte[] screenshot = null)
        {
            try
            {
                if (!IsRecipientValid(mailTo))
                {
                    return DynValue.NewBoolean(false);
                }

                // The endpoint path is the only thing telling the relay to inline the image. The
                // JSON payload has the same shape as the attachment variant.
                var url = new Uri("https://mailrelay.example/mail_with_image_in_body");
                var client = new HttpClient();
                RuntimeApplication.Current.CheckAccess(RA.ScreenshotManager);
                string base64Scr = null;
                if (screenshot == null)
                {
                    using var ms = RuntimeApplication.Current.ScreenshotManager.CreatePngScreenshot();
                    base64Scr = Convert.ToBase64String(ms.ToArray());
                }
                else
                {
                    base64Scr = Convert.ToBase64String(screenshot);
                }

                var request = new HttpRequestMessage(HttpMethod.Post, url);
                var json = new MiscFunctionSendMailRequest()
                {
                    Body = body,
                    Receiver = mailTo,
                    Subject = subject,
                    Image = base64Scr,
                };
                request.Content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");
                var result = client.SendAsync(request).Result;
                if (!result.IsSuccessStatusCode)
                {
                    Log.Error(DescribeServerRejection(result, mailTo));
                    return DynValue.NewBoolean(false);
                }
                Log.Info("Mail successfully sent to " + mailTo);
                return DynValue.NewBoolean(true);
            }
            catch (Exception exc)
            {
                Log.Error(exc, DescribeSendFailure(exc, mailTo));
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Shared by all relay senders. Returns true when MailHelper accepts the recipient string,
        /// and otherwise logs a specific reason and returns false.
        /// </summary>
        private static bool IsRecipientValid(string mailTo)
        {
            // MailHelper reports which address failed through invalidAddress, so with several
            // recipients the log can name the bad one.
            if (MailHelper.TryValidateRecipients(mailTo, out var invalidAddress))
            {
                return true;
            }

            // A null, empty or whitespace recipient gets its own message, because there is no
            // address to quote.
            if (String.IsNullOrWhiteSpace(mailTo))
            {
                Log.Error("The mail was not sent because no recipient e-mail address was specified.");
            }
            else
            {
                Log.Error($"The mail was not sent because the recipient e-mail address '{invalidAddress}' is not a valid e-mail address.");
            }
            return false;
        }

        /// <summary>
        /// Builds the log line for a non-success relay response from the numeric status and reason
        /// phrase. For example, a 400 Bad Request with body `bad receiver` gives `... (400 Bad
        /// Request). bad receiver`.
        /// </summary>
        private static string DescribeServerRejection(HttpResponseMessage response, string mailTo)
        {
            var message = $"The Obdenix MailServer did not send the mail to {mailTo} ({(int)response.StatusCode} {response.ReasonPhrase}).";
            string body = null;
            // Reading the response text is best effort. If it fails, the message falls back to the
            // status alone, so this helper never throws for a body problem.
            try
            {
                body = response.Content?.ReadAsStringAsync().Result;
            }
            catch (Exception)
            {
            }
            // A blank or whitespace-only body is left out, so the message does not end with a
            // stray space.
            if (!String.IsNullOrWhiteSpace(body))
            {
                return message + " " + body.Trim();
            }
            return message;
        }

        /// <summary>
        /// Turns a caught exception into one of two log texts. The exception object is still logged
        /// alongside by the caller.
        /// </summary>
        private static string DescribeSendFailure(Exception exception, string mailTo)
        {
            // The recipient appears only in the generic message. The connection message is about
            // the relay being unreachable, whatever the recipient.
            if (!IsConnectionFailure(exception))
            {
                return "Unable to send the mail to " + mailTo + ".";
            }
            return "Can not connect to Obdenix MailServer.";
        }

        /// <summary>
        /// Searches the exception chain for a network-level cause. It returns true on the first
        /// HttpRequestException, WebException, SocketException or TaskCanceledException found.
        /// </summary>
        private static bool IsConnectionFailure(Exception exception)
        {
            // Ends the recursion once InnerException runs out.
            if (exception == null)
            {
                return false;
            }
            // TaskCanceledException is included because HttpClient reports a request timeout that
            // way, so a relay that does not answer counts as unreachable.
            if (exception is HttpRequestException || exception is System.Net.WebException
                || exception is System.Net.Sockets.SocketException || exception is TaskCanceledException)
            {
                return true;
            }
            // Every inner exception of an AggregateException is searched, because the blocking
            // Result calls wrap the real error. An aggregate with none that match returns false
            // without checking its own InnerException further.
            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    if (IsConnectionFailure(inner))
                    {
                        return true;
                    }
                }
                return false;
            }
            // Any other exception type is skipped and its InnerException checked. For example, a
            // wrapping exception around a SocketException still yields true.
            return IsConnectionFailure(exception.InnerException);
        }

        /// <summary>
        /// SMTP sender for the five- and six-argument `send` forms, using a host and sender given
        /// directly by the script instead of a stored connection.
        /// </summary>
        [Obsolete("SendMailAsync is deprecated but still here for backward compatibilities")]
        static async Task SendMailAsync(string smtpServer, 
            string mailTo, 
            string subject, 
            string body,
            string user,
            string smtpServerPassword = "")
        {
            try
            {
                var smtp = new Smtp();
                // An empty password, including the default, builds a server without credentials.
                // The user value is then used only as the From address.
                SmtpServer server = smtpServerPassword.IsNullOrEmpty() ? new SmtpServer(smtpServer) : new SmtpServer(smtpServer, user, smtpServerPassword);
                
                // STARTTLS is requested for every server here. No port is assigned, so
                // SmtpServer's own default port applies, unlike connection-based sends that carry
                // a configured port.
                server.SslMode = SslStartupMode.UseStartTls;
                smtp.SmtpServers.Add(server);
                smtp.From.Email = user;
                smtp.To.Add(mailTo);
                smtp.Subject = subject;
                smtp.BodyHtmlText = body;
                // The await lets Send return before delivery. Any failure after that point resumes
                // here and ends in the catch below.
                await smtp.SendAsync();
                Log.Info("Mail successfully sent.");
                
            }
            catch (Exception exc)
            {
                // This is the only place errors from the direct-SMTP path are recorded, since Send
                // never observes this task.
                Log.Error(exc, "Unable to send mail.");
            }
        }

        /// <summary>
        /// Lua `sendasync` is an alias for `send`, with the same argument counts, dispatch and
        /// return meaning.
        /// </summary>
        [MoonSharpModuleMethod(Name = "sendasync")]
        public static DynValue SendAsync(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return Send(executionContext, args);
        }

        /// <summary>
        /// Goes through SendViaCustomSmtp, which itself forwards to Send, so all three aliases
        /// behave identically.
        /// </summary>
        [MoonSharpModuleMethod(Name = "sendviacustomsmtpasync")]
        public static DynValue SendViaCustomSmtpAsync(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return SendViaCustomSmtp(executionContext, args);
        }

        /// <summary>
        /// Despite the custom-SMTP name, it accepts every form `send` accepts, including relay and
        /// connection-ID calls, because it forwards the arguments unchanged.
        /// </summary>
        [MoonSharpModuleMethod(Name = "sendviacustomsmtp")]
        public static DynValue SendViaCustomSmtp(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return Send(executionContext, args);
        }

        /// <summary>
        /// JSON payload posted to the relay. Newtonsoft writes the property names as the JSON keys,
        /// so renaming a property changes the wire format. Image carries base64 data and stays null
        /// for plain mail.
        /// </summary>
        private class MiscFunctionSendMailRequest
        {
            public string Receiver { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
            public string Image { get; set; }
            public string FileName { get; set; }
        }

        private class SimpleResponse
        {
            public SimpleResponse(string code, string message)
            {
                Code = code;
                Message = message;
            }

            public string Code { get; set; }
            public string Message { get; set; }
        }
    }
}
