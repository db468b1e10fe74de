// Stand-in for MailBee.NET's IMAP client (see MailBee.cs): only the members this code base calls,
// handing on to MailKit's ImapClient. Message sets are "n", "a:b" or comma lists of them, read as
// UIDs or as sequence numbers as the caller says. Error codes are the ones callers switch on:
// 50 the connection failed, 52 the server did not answer as an IMAP server, 113 the login was refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using MailBee.Mime;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;

namespace MailBee
{
    public partial class MailBeeException
    {
        public MailBeeException(int errorCode, string message, Exception innerException) : this(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}

namespace MailBee.Mime
{
    public class MailMessage
    {
        public DateTime DateReceived { get; set; }

        public EmailAddress From { get; set; } = new EmailAddress();

        public string Subject { get; set; }

        public string BodyHtmlText { get; set; }

        public string BodyPlainText { get; set; }

        public long UidOnServer { get; set; }
    }

    public class MailMessageCollection : List<MailMessage>
    {
    }
}

namespace MailBee.ImapMail
{
    public class UidCollection : List<long>
    {
    }

    public enum MessageFlagAction
    {
        Add,
        Remove,
        Replace
    }

    public class Imap
    {
        private readonly ImapClient _client = new ImapClient();
        private IMailFolder _folder;

        /// <summary>Milliseconds.</summary>
        public int Timeout
        {
            get => _client.Timeout;
            set => _client.Timeout = value;
        }

        public bool IsConnected => _client.IsConnected;

        public bool SetSeenForEntireMessages { get; set; }

        public int MessageCount => _folder?.Count ?? 0;

        public async Task<bool> ConnectAsync(string serverName, int port)
        {
            try
            {
                await _client.ConnectAsync(serverName, port, SecureSocketOptions.Auto);
                return true;
            }
            catch (SocketException ex)
            {
                throw new MailBeeException(50, ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new MailBeeException(52, ex.Message, ex);
            }
        }

        public async Task<bool> LoginAsync(string accountName, string password)
        {
            try
            {
                await _client.AuthenticateAsync(accountName, password);
                return true;
            }
            catch (AuthenticationException ex)
            {
                throw new MailBeeException(113, ex.Message, ex);
            }
        }

        public async Task<bool> SelectFolderAsync(string folderName)
        {
            _folder = string.IsNullOrEmpty(folderName) || folderName.Equals("INBOX", StringComparison.OrdinalIgnoreCase)
                ? _client.Inbox
                : await _client.GetFolderAsync(folderName);
            await _folder.OpenAsync(FolderAccess.ReadWrite);
            return true;
        }

        /// <summary>The UIDs of all messages in the selected folder.</summary>
        public async Task<UidCollection> SearchAsync()
        {
            var result = new UidCollection();
            result.AddRange((await _folder.SearchAsync(SearchQuery.All)).Select(uid => (long)uid.Id));
            return result;
        }

        public Task<MailMessageCollection> DownloadMessageHeadersAsync(string messageIndexSet, bool indexIsUid)
            => DownloadAsync(messageIndexSet, indexIsUid, false);

        public Task<MailMessageCollection> DownloadEntireMessagesAsync(string messageIndexSet, bool indexIsUid)
            => DownloadAsync(messageIndexSet, indexIsUid, true);

        public async Task<bool> SetMessageFlagsAsync(string messageIndexSet, bool indexIsUid, string flags, MessageFlagAction action, bool silentMode)
        {
            var uids = await ResolveAsync(messageIndexSet, indexIsUid);
            var messageFlags = ParseFlags(flags);
            switch (action)
            {
                case MessageFlagAction.Add:
                    await _folder.AddFlagsAsync(uids, messageFlags, silentMode);
                    break;
                case MessageFlagAction.Remove:
                    await _folder.RemoveFlagsAsync(uids, messageFlags, silentMode);
                    break;
                default:
                    await _folder.SetFlagsAsync(uids, messageFlags, silentMode);
                    break;
            }

            return true;
        }

        public bool Disconnect()
        {
            _client.Disconnect(true);
            return true;
        }

        public async Task<bool> DisconnectAsync()
        {
            await _client.DisconnectAsync(true);
            return true;
        }

        private async Task<MailMessageCollection> DownloadAsync(string messageIndexSet, bool indexIsUid, bool entire)
        {
            var uids = await ResolveAsync(messageIndexSet, indexIsUid);
            var summaries = await _folder.FetchAsync(uids, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.InternalDate);
            var messages = new MailMessageCollection();
            foreach (var summary in summaries)
            {
                var sender = summary.Envelope?.From?.Mailboxes.FirstOrDefault();
                var message = new MailMessage
                {
                    DateReceived = (summary.InternalDate ?? summary.Envelope?.Date ?? DateTimeOffset.MinValue).LocalDateTime,
                    From = new EmailAddress { Email = sender?.Address, DisplayName = sender?.Name },
                    Subject = summary.Envelope?.Subject,
                    UidOnServer = summary.UniqueId.Id
                };

                if (entire)
                {
                    var mime = await _folder.GetMessageAsync(summary.UniqueId);
                    message.BodyHtmlText = mime.HtmlBody;
                    message.BodyPlainText = mime.TextBody;
                }

                messages.Add(message);
            }

            if (entire && SetSeenForEntireMessages && uids.Count > 0)
            {
                await _folder.AddFlagsAsync(uids, MessageFlags.Seen, true);
            }

            return messages;
        }

        /// <summary>Turns a message set into UIDs; sequence numbers count from 1.</summary>
        private async Task<IList<UniqueId>> ResolveAsync(string messageIndexSet, bool indexIsUid)
        {
            var numbers = new List<uint>();
            foreach (var part in (messageIndexSet ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var bounds = part.Split(':');
                var first = uint.Parse(bounds[0]);
                var last = bounds.Length > 1 ? uint.Parse(bounds[1]) : first;
                for (var n = Math.Min(first, last); n <= Math.Max(first, last); n++)
                {
                    numbers.Add(n);
                }
            }

            if (indexIsUid)
            {
                return numbers.Select(n => new UniqueId(n)).ToList();
            }

            var indexes = numbers.Where(n => n >= 1 && n <= _folder.Count).Select(n => (int)n - 1).ToList();
            var summaries = await _folder.FetchAsync(indexes, MessageSummaryItems.UniqueId);
            return summaries.Select(summary => summary.UniqueId).ToList();
        }

        private static MessageFlags ParseFlags(string flags)
        {
            var result = MessageFlags.None;
            foreach (var flag in (flags ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                switch (flag.TrimStart('\\').ToUpperInvariant())
                {
                    case "SEEN": result |= MessageFlags.Seen; break;
                    case "ANSWERED": result |= MessageFlags.Answered; break;
                    case "FLAGGED": result |= MessageFlags.Flagged; break;
                    case "DELETED": result |= MessageFlags.Deleted; break;
                    case "DRAFT": result |= MessageFlags.Draft; break;
                }
            }

            return result;
        }
    }
}
