/*
 * Lists the most recent messages of an IMAP folder through MailBee as rows of timestamp, sender,
 * subject and a body placeholder. The client connects to the script-evaluated server, logs in and
 * selects the element's folder. It then downloads either full messages or only headers for a
 * contiguous range at the end of the folder, sized by MaxItems and the preview row count. MailBee
 * error codes are mapped to readable messages. The connection is closed in every case, and the
 * table is stored and published only on success.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using MailBee;
using MailBee.ImapMail;
using MailBee.Mime;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using System.Net.Sockets;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers;

internal class MailListElementInfoHelper : ElementInfoHelper<MailListElementInfo>
{
    public MailConnectionInfo Connection { get; set; }

    public MailListElementInfoHelper(MailListElementInfo elementInfo, MailConnectionInfo connection)
        : base(elementInfo)
    {
        // Sets the MailBee library's process-wide license key on every construction, before any
        // Imap client is created.
        MailBee.Global.LicenseKey = @"<MAILBEE_LICENSE_KEY>";
        Connection = connection ?? throw new ArgumentNullException(nameof(connection));
    }

    public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
    {
        await base.GetPreviewDataAsync(cancellationToken).ConfigureAwait(false);

        var queryResult = new DataTable("RESULT");
        var client = new Imap();
        client.Timeout = 6000;
        try
        {
            queryResult.Columns.Add("Timestamp", typeof(string));
            queryResult.Columns.Add("From", typeof(string));
            queryResult.Columns.Add("Subject", typeof(string));
            queryResult.Columns.Add("Body", typeof(string));

            // A password that cannot be decrypted is used as stored.
            var password = CryptoHelper.TryDecryptText(Connection.Password, out var decryptedPassword) ? decryptedPassword : Connection.Password;
            // Only the server name goes through script evaluation; a port of zero or below falls
            // back to 993, the standard IMAPS port.
            await client.ConnectAsync(ScriptHelper.EvalText(Connection.Server), Connection.Port <= 0 ? 993 : Connection.Port).ConfigureAwait(false);
            await client.LoginAsync(Connection.UserName, password).ConfigureAwait(false);
            await client.SelectFolderAsync(ElementInfo.Folder).ConfigureAwait(false);
            if (client.MessageCount > 0)
            {
                // An unparsable MaxItems leaves 0, which selects the preview count, as does any
                // value at or above it.
                int.TryParse(ElementInfo.MaxItems, out var maxItems);
                var readLimit = maxItems >= SettingsHelper.ReadPreviewDataCount() || maxItems == 0 
                    ? SettingsHelper.ReadPreviewDataCount() 
                    : maxItems;
                // Takes the newest messages by sequence number: with 120 messages and a limit of
                // 50, start is 71 and the set is "71:120".
                var count = client.MessageCount > readLimit ? readLimit : client.MessageCount;
                var start = client.MessageCount - count + 1;
                var end = client.MessageCount;
                MailMessageCollection messages = null;
                if (ElementInfo.DownloadEntireMessage)
                {
                    // The false argument means the range holds sequence numbers rather than UIDs.
                    messages = await client.DownloadEntireMessagesAsync(start + ":" + end, false).ConfigureAwait(false);
                }
                else
                {
                    messages = await client.DownloadMessageHeadersAsync(start + ":" + end, false);
                }

                foreach (MailMessage message in messages)
                {
                    var newRow = queryResult.NewRow();
                    try
                    {
                        newRow["Timestamp"] = message.DateReceived.ToString();
                        newRow["From"] = message.From.Email;
                        newRow["Subject"] = message.Subject ?? string.Empty;
                        // The Body column never holds message text, only a localized note that
                        // depends on DownloadEntireMessage.
                        newRow["Body"] = ElementInfo.DownloadEntireMessage ?  ResourcesHelper.GetValue("MailListElementInfoHelper_TheBodyIsOnlyLoadedInTheRuntime_") : ResourcesHelper.GetValue("MailListElementInfoHelper_BodyIsDeactivated_");
                    }
                    catch (Exception e)
                    {
                        // This MessageException is not a MailBeeException, so the general catch
                        // below wraps it again in the unable-to-read message.
                        throw new MessageException(e.ToString());
                    }

                    queryResult.Rows.Add(newRow);
                }
            }
        }
        catch (MailBeeException e)
        {
            // 52, 50 and 113 get specific messages; any other MailBee code falls through to its
            // own message below.
            switch (e.ErrorCode)
            {
                case 52:
                    throw new MessageException(ResourcesHelper.GetValue("MailListElementInfoHelper_ImapServerNotReachablePleaseCheckIfThePortIsValid"));
                case 50:
                    var msg = e.InnerException != null ? e.InnerException.Message : e.Message;
                    if (e.InnerException is SocketException exception)
                    {
                        // 11001 is the Winsock host-not-found code, reported as an invalid server
                        // address; other socket errors keep their own message.
                        if (exception.ErrorCode == 11001)
                        {
                            msg = ResourcesHelper.GetValue("MailListElementInfoHelper_ImapServerNotReachablePleaseCheckIfTheAddressIsValid");
                        }
                        else
                        {
                            msg = exception.Message;
                        }
                    }
                    throw new MessageException(msg);
                case 113:
                    throw new MessageException(ResourcesHelper.GetValue("MailListElementInfoHelper_AccessDeniedPleaseCheckCredentialsAndSharingRights"));
            }

            throw new MessageException(e.Message);
        }
        catch (Exception e)
        {
            // Non-MailBee failures release the table and keep the original exception as the inner
            // exception.
            queryResult.Dispose();
            throw new MessageException(ResourcesHelper.GetValue("MailListElementInfoHelper_UnableToReadAndProcessMailData_"), e);
        }
        finally
        {
            // Runs after errors as well, so a connection opened before a failed login or download
            // is closed.
            if (client != null && client.IsConnected)
            {
                client.Disconnect();
            }
        }

        LastPreviewData = new ElementInfoPreviewData { DataTable = queryResult };
        UpdatePreviewData(true);
    }
}
