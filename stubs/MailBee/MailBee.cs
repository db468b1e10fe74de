// Stand-in for the MailBee.NET library, which no registry serves: only the members this code base
// calls (SMTP here, IMAP in Imap.cs), handing on to MailKit. The licence key is only stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MailBee.Mime;
using MailBee.Security;
using MailKit.Security;
using MimeKit;

namespace MailBee
{
    public static class Global
    {
        public static string LicenseKey { get; set; }
    }

    public partial class MailBeeException : Exception
    {
        public MailBeeException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

namespace MailBee.Security
{
    public enum SslStartupMode
    {
        Manual,
        OnConnect,
        UseStartTls,
        UseStartTlsIfSupported
    }
}

namespace MailBee.Mime
{
    public class EmailAddress
    {
        public string Email { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>Add takes one address or a list separated by ';' or ','.</summary>
    public class EmailAddressCollection : List<EmailAddress>
    {
        public void Add(string addresses)
        {
            foreach (var address in (addresses ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(address))
                {
                    Add(new EmailAddress { Email = address.Trim() });
                }
            }
        }
    }
}

namespace MailBee.SmtpMail
{
    public class SmtpServer
    {
        public SmtpServer(string name)
        {
            Name = name;
        }

        public SmtpServer(string name, string accountName, string password) : this(name)
        {
            AccountName = accountName;
            Password = password;
        }

        public string Name { get; set; }

        public string AccountName { get; set; }

        public string Password { get; set; }

        public int Port { get; set; } = 25;

        public SslStartupMode SslMode { get; set; } = SslStartupMode.Manual;
    }

    public class Smtp
    {
        private readonly List<string> _attachments = new List<string>();

        public List<SmtpServer> SmtpServers { get; } = new List<SmtpServer>();

        public EmailAddress From { get; } = new EmailAddress();

        public EmailAddressCollection To { get; } = new EmailAddressCollection();

        public string Subject { get; set; }

        public string BodyHtmlText { get; set; }

        public void AddAttachment(string filename) => _attachments.Add(filename);

        public bool Send() => SendAsync().GetAwaiter().GetResult();

        /// <summary>Tries the servers in order; the first that accepts the message ends the send.</summary>
        public async Task<bool> SendAsync()
        {
            if (SmtpServers.Count == 0)
            {
                throw new MailBeeException("No SMTP server was added.");
            }

            var message = CreateMessage();
            Exception lastError = null;
            foreach (var server in SmtpServers)
            {
                try
                {
                    using var client = new MailKit.Net.Smtp.SmtpClient();
                    await client.ConnectAsync(server.Name, server.Port, ToSecureSocketOptions(server.SslMode));
                    if (!string.IsNullOrEmpty(server.AccountName) && server.Password != null)
                    {
                        await client.AuthenticateAsync(server.AccountName, server.Password);
                    }
                    await client.SendAsync(message);
                    await client.DisconnectAsync(true);
                    return true;
                }
                catch (Exception ex)
                {
                    lastError = ex;
                }
            }

            throw new MailBeeException("Sending the message failed: " + lastError.Message, lastError);
        }

        private MimeMessage CreateMessage()
        {
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(From.DisplayName ?? string.Empty, From.Email));
            message.To.AddRange(To.Select(address => new MailboxAddress(address.DisplayName ?? string.Empty, address.Email)));
            message.Subject = Subject ?? string.Empty;

            var body = new BodyBuilder { HtmlBody = BodyHtmlText ?? string.Empty };
            foreach (var attachment in _attachments)
            {
                body.Attachments.Add(Path.GetFileName(attachment), File.ReadAllBytes(attachment));
            }
            message.Body = body.ToMessageBody();
            return message;
        }

        private static SecureSocketOptions ToSecureSocketOptions(SslStartupMode mode) => mode switch
        {
            SslStartupMode.OnConnect => SecureSocketOptions.SslOnConnect,
            SslStartupMode.UseStartTls => SecureSocketOptions.StartTls,
            SslStartupMode.UseStartTlsIfSupported => SecureSocketOptions.StartTlsWhenAvailable,
            _ => SecureSocketOptions.None
        };
    }
}
