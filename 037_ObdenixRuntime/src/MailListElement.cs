/*
 * Loads mail messages from an IMAP folder into a reloadable list of rows, using the MailBee IMAP
 * client. LoadDataFromXml reads the configuration from XML. Validate checks the mail connection
 * and fills in defaults, and SetupOverrideAsync registers an optional per-message script. Each
 * reload connects, logs in and selects the folder, then fetches the last messages of the search
 * result by UID. It turns each message into a row with Timestamp, From, Subject and Body columns
 * and runs the script for it. Finally it marks headers-only downloads as seen and disconnects.
 */
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Scripting;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using MailBee.ImapMail;
using MailBee.Mime;
using MailBee;
using UidCollection = MailBee.ImapMail.UidCollection;

namespace Obdenix.Runtime
{
    public class MailListElement : ReloadableListElement
    {
        /// <summary>
        /// Runs once before the type is first used, so the mail library's license key is set before
        /// ReloadOverrideAsync creates any Imap instance.
        /// </summary>
        static MailListElement()
        {
            Global.LicenseKey = @"<mailbee-license-key>";
        }

        /// <summary>
        /// Holds the name returned when Script is registered. It stays null when no script is
        /// configured, and ReloadOverrideAsync then skips script evaluation.
        /// </summary>
        private string _scriptFuncName;

        #region Properties

        public string Folder { get; set; }
        public string Script { get; set; }
        /// <summary>
        /// When true, full messages are downloaded and the download itself marks them seen. When
        /// false, only headers are fetched and the seen flag is set afterwards.
        /// </summary>
        public bool DownloadEntireMessage { get; set; }
        /// <summary>
        /// Selects BodyHtmlText instead of BodyPlainText for the Body column.
        /// </summary>
        public bool HtmlContent { get; set; }

        public MailConnection Connection
        {
            // Null when the base connection is missing or of another type, and Validate rejects
            // that case.
            get { return base.Connection as MailConnection; }
        }
        #endregion


        /// <summary>
        /// Registers the script under this element's type and name with one parameter named
        /// message, before base setup runs, so reloads can call it once per message.
        /// </summary>
        protected override async Task SetupOverrideAsync()
        {
            if (Script.IsNotNullOrEmpty())
            {
                _scriptFuncName = await ScriptHelper.AddScriptForDataElement(
                    this.GetType().Name,
                    this.Name,
                    new[]
                    {
                        "message"
                    },
                    Script);
            }

            await base.SetupOverrideAsync();
        }

        /// <summary>
        /// Throws on a missing connection, blank server, non-positive port, blank user name or
        /// password, no columns, or a column without a name or element name. A blank Folder becomes
        /// INBOX and a negative MaxItems becomes 0, which later means load every message.
        /// </summary>
        protected override void Validate()
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("The credential set is not valid or can not be found.");
            }

            if (Connection.Server.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException("Server is not a valid URI for Mail data source.");
            }
            if (Connection.Port <= 0)
            {
                throw new InvalidOperationException("Port is not valid for Mail data source.");
            }
            if (Connection.UserName.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException("UserName is not valid for Mail data source.");
            }
            if (Connection.Password.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException("Password is not valid for Mail data source.");
            }
            if (Folder.IsNullOrWhiteSpace())
            {
                Folder = "INBOX";
            }
            if (MaxItems < 0)
            {
                MaxItems = 0;
            }
            if (Columns.Count == 0)
            {
                throw new InvalidOperationException("No columns are defined for Mail data source.");
            }
            if (Columns.Any(c => c.Name.IsNullOrWhiteSpace() || c.ElementName.IsNullOrWhiteSpace()))
            {
                throw new InvalidOperationException("At least one columns is not valid for Mail data source.");
            }
        }

        /// <summary>
        /// Opens a fresh Imap session on every reload and ends it in the finally block. Exceptions
        /// from connect, login, search or download still reach the caller, while failures on single
        /// messages are only logged.
        /// </summary>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            var imap = new Imap();
            try
            {
                await imap.ConnectAsync(Connection.Server, Connection.Port).ConfigureAwait(false);
                // A password that cannot be decrypted is sent as stored, so both encrypted and
                // plain values are accepted.
                string decryptedPassword = String.Empty;
                if (!CryptoHelper.TryDecryptText(Connection.Password, out decryptedPassword))
                {
                    decryptedPassword = Connection.Password;
                }
                await imap.LoginAsync(Connection.UserName, decryptedPassword).ConfigureAwait(false);
                await imap.SelectFolderAsync(Folder).ConfigureAwait(false);

                // An empty folder clears the list on the dispatcher. A folder with messages but an
                // empty search result leaves the current items as they are.
                if (imap.MessageCount > 0)
                {
                    var uidList = await imap.SearchAsync();
                    if (uidList.Count > 0)
                    {
                        // A MaxItems of 0 loads every UID found; any other value is the number of
                        // UIDs to keep.
                        int numberOfMessagesToLoad = 
                            MaxItems == 0 ? 
                                uidList.Count : 
                                MaxItems;

                        string uidRange =
                            uidList
                                .ToArray()
                                .Skip(uidList.Count - numberOfMessagesToLoad)
                                .ToString();

                        // Skipping Count minus the limit keeps the tail of the search result. With
                        // ten UIDs and MaxItems 3, seven are skipped and the last three are joined
                        // below into a comma-separated set. A limit above Count gives a negative
                        // skip, which keeps every UID.
                        var uidListReversed =
                            uidList
                                .ToArray()
                                .Skip(uidList.Count - numberOfMessagesToLoad)
                                .ToArray();

                        uidRange = string.Join(",", uidListReversed);

                        MailMessageCollection messages;
                        if (DownloadEntireMessage)
                        {
                            imap.SetSeenForEntireMessages = true;
                            // The true argument makes the library read uidRange as UIDs rather
                            // than sequence numbers.
                            messages = await imap.DownloadEntireMessagesAsync(uidRange, true).ConfigureAwait(false);
                        }
                        else
                        {
                            messages = await imap.DownloadMessageHeadersAsync(uidRange, true).ConfigureAwait(false);
                        }

                        var newItems = new ObjectElementCollection();

                        // Script evaluation runs only when setup registered a function name.
                        var exe = _scriptFuncName.IsNotNullOrWhiteSpace();

                        foreach (MailMessage message in messages)
                        {
                            // A failure on one message is logged and the loop moves on to the
                            // next, so one bad message does not stop the reload.
                            try
                            {
                                var timestamp = message.DateReceived.ToString() ?? string.Empty;
                                var from = message.From.Email ?? string.Empty;
                                var subject = message.Subject ?? string.Empty;
                                var body = HtmlContent ? message.BodyHtmlText : message.BodyPlainText;

                                var objEl = new ObjectElement();
                                // The column collection must contain entries named Timestamp,
                                // From, Subject and Body. Validate only checks that columns exist
                                // and have names.
                                objEl.Add(Columns["Timestamp"].CreateProperty(timestamp));
                                objEl.Add(Columns["From"].CreateProperty(from));
                                objEl.Add(Columns["Subject"].CreateProperty(subject));
                                objEl.Add(Columns["Body"].CreateProperty(body));

                                newItems.Add(objEl);

                                if (exe)
                                {
                                    RuntimeApplication.Current.CheckAccess(RA.Data);
                                    var data = RuntimeApplication.Current.Data;

                                    // The script receives the same four values just written to the
                                    // row, wrapped as user data for its message parameter.
                                    var mailMessageContext = new MailMessageContext(timestamp, from, subject, body);
                                    await ScriptHelper.EvalFuncAsync(_scriptFuncName, new MailMessageUserData(mailMessageContext)).ConfigureAwait(true);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error(e);
                            }
                            Items = newItems;
                        }

                        // Update runs once, after the loop over the downloaded messages.
                        Update();

                        // A headers-only download does not mark messages as read, so each
                        // downloaded UID gets the SEEN flag here. A failure on one message is
                        // logged and skipped.
                        if (!DownloadEntireMessage)
                        {
                            foreach (MailMessage message in messages)
                            {
                                try
                                {
                                    await imap.SetMessageFlagsAsync(message.UidOnServer.ToString(),
                                        true, "\\SEEN", MessageFlagAction.Add, true).ConfigureAwait(false);

                                }
                                catch (Exception e)
                                {
                                    Log.Error(e);
                                }
                            }
                        }
                    }
                }
                else
                {
                    DispatcherHelper.Run(() => { Items.Clear(); });
                }
            }
            finally
            {
                // Disconnect errors are logged rather than thrown, so they cannot replace an
                // exception coming from the try block.
                if (imap != null && imap.IsConnected)
                {
                    try
                    {
                        await imap.DisconnectAsync().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads DownloadEntireMessage, HtmlContent and Script from attributes, with both flags
        /// defaulting to false, and Folder from a child element. When several Folder elements
        /// exist, the last one wins.
        /// </summary>
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);
            this.DownloadEntireMessage = element.AttributeValueOrDefault("DownloadEntireMessage", false);
            this.HtmlContent = element.AttributeValueOrDefault("HtmlContent", false);
            this.Script = element.AttributeValueOrDefault("Script");

            foreach (var e in element.Elements())
            {
                if (e.Name.LocalName.Equals("Folder", StringComparison.Ordinal))
                {
                    Folder = e?.Value;
                }
            }
        }

        /// <summary>
        /// Creates an instance and fills it through the generic base loader under the MailList
        /// element name.
        /// </summary>
        public static MailListElement FromXml(XElement element)
        {
            return FromXml<MailListElement>(new MailListElement(), element, "MailList");
        }
    }
}
