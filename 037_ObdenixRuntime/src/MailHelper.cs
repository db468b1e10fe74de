/*
 * Sends mail for script callers through a configured SMTP connection and checks recipient lists.
 * Three send methods build a MailBee Smtp from the connection, decrypting the password when one is
 * stored and mapping the secure-socket option. They attach nothing, a screenshot file, or a
 * base64-decoded file written into a temp folder created for that call. The inline-screenshot
 * variant instead builds a System.Net.Mail message through CreateMailWithImageCid and sends it
 * with SmtpClient. Every send method catches all exceptions, logs, and returns a MoonSharp boolean
 * DynValue.
 */
using System;
using MailBee.SmtpMail;
using Obdenix.Common.Core.Enums;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using Obdenix.Common;
using Obdenix.Common.Logging;
using MailBee.Security;
using MoonSharp.Interpreter;
using Obdenix.Runtime.ConnectionManager;
using System.IO;

namespace Obdenix.Runtime
{
    public static class MailHelper
    {
        /// <summary>
        /// Auto uses STARTTLS only if the server offers it, SslTls starts TLS on connect, and None
        /// leaves TLS to manual control. Any other value falls back to UseStartTls.
        /// </summary>
        private static SslStartupMode ToMailBeeSslMode(MailSecureSocketOption option)
        {
            switch (option)
            {
                case MailSecureSocketOption.Auto:
                    return SslStartupMode.UseStartTlsIfSupported;
                case MailSecureSocketOption.SslTls:
                    return SslStartupMode.OnConnect;
                case MailSecureSocketOption.None:
                    return SslStartupMode.Manual;
                default:
                    return SslStartupMode.UseStartTls;
            }
        }

        /// <summary>
        /// Each call gets its own GUID folder ("N" format, hex digits without hyphens), so
        /// attachments sharing a file name cannot collide and keep that name. GetFileName strips
        /// directories, so "sub/report.pdf" becomes "report.pdf" inside the folder.
        /// </summary>
        private static string CreateTempAttachmentPath(string fileName)
        {
            var tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempFolder);
            return Path.Combine(tempFolder, Path.GetFileName(fileName));
        }

        /// <summary>
        /// Deletes the whole folder recursively, not just the file, so it must only receive paths
        /// made by CreateTempAttachmentPath.
        /// </summary>
        private static void DeleteTempAttachment(string path)
        {
            string dir = Path.GetDirectoryName(path);
            if (dir != null && Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        public static bool TryValidateRecipients(string mailTo, out string invalidAddress)
        {
            invalidAddress = mailTo;

            if (string.IsNullOrWhiteSpace(mailTo))
                return false;

            var recipients = mailTo.Split(new[] { ';', ',' },
                StringSplitOptions.RemoveEmptyEntries);

            // Reached when the input holds only separators, such as ";,".
            if (recipients.Length == 0)
                return false;

            foreach (var recipient in recipients)
            {
                if (!IsValidMailAddress(recipient.Trim()))
                {
                    invalidAddress = recipient.Trim();
                    return false;
                }
            }

            invalidAddress = null;
            return true;
        }

        /// <summary>
        /// Stricter than MailAddress parsing alone, because it also needs a user part and a dotted
        /// host without a leading or trailing dot. So "user@localhost" and "user@host." are
        /// rejected, and parse exceptions map to false.
        /// </summary>
        private static bool IsValidMailAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;

            try
            {
                var addr = new MailAddress(address);
                return !string.IsNullOrEmpty(addr.User) &&
                       addr.Host.Contains('.') &&
                       !addr.Host.StartsWith(".") &&
                       !addr.Host.EndsWith(".");
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// The body is HTML-encoded into a paragraph and followed by an image referenced by content
        /// id. The image is a LinkedResource in the same HTML view, so clients show it inline
        /// rather than as an attachment.
        /// </summary>
        public static MailMessage CreateMailWithImageCid(string fromEmail, string toEmail, string subject, string body, byte[] imageBytes)
        {
            MailMessage message = new MailMessage
            {
                From = new MailAddress(fromEmail),
                Subject = subject,
                IsBodyHtml = true,
                To = { toEmail }
            };

            // The img src "cid:" value and the resource's ContentId must match, and a fresh GUID
            // keeps them unique per message.
            string cid = Guid.NewGuid().ToString();

            // HtmlEncode makes markup in body show as literal text, unlike the other send methods,
            // which pass body as raw HTML.
            AlternateView view = AlternateView.CreateAlternateViewFromString(
                $@"
            <html>
                <body>
                    <p>{WebUtility.HtmlEncode(body)}</p>
                    <img src='cid:{cid}' alt='Screenshot'/>
                </body>
            </html>", System.Text.Encoding.UTF8, "text/html");

            LinkedResource resource = new LinkedResource(
                new MemoryStream(imageBytes),
                "image/jpeg"
            )
            {
                ContentId = cid,
                TransferEncoding = TransferEncoding.Base64,
                ContentType = new ContentType("image/jpeg"),
                ContentLink = new Uri("cid:" + cid)
            };

            view.LinkedResources.Add(resource);
            message.AlternateViews.Add(view);

            return message;
        }

        /// <summary>
        /// Without a stored password the server is used without credentials; otherwise the user
        /// name and decrypted password authenticate. The sender address is always the connection's
        /// user name, and true is returned only after Send completes.
        /// </summary>
        public static DynValue SendMailUsingConnection(MailConnection connection, string mailTo, string subject, string body)
        {
            try
            {
                var smtp = new Smtp();
                var smtpServer = connection.Password.IsNullOrEmpty()
                    ? new SmtpServer(connection.ServerSMTP)
                    : new SmtpServer(connection.ServerSMTP, connection.UserName, CryptoBase.DecryptText(connection.Password));

                smtpServer.Port = connection.PortSMTP;
                smtpServer.SslMode = ToMailBeeSslMode(connection.SecureSocketOption);

                smtp.SmtpServers.Add(smtpServer);
                smtp.From.Email = connection.UserName;
                smtp.To.Add(mailTo);
                smtp.Subject = subject;
                smtp.BodyHtmlText = body;

                smtp.Send();

                Log.Info("Mail successfully sent to " + mailTo);
                return DynValue.NewBoolean(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to send mail to " + mailTo);
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// With no screenshot given, a PNG of the current screen is captured now; either way the
        /// file is written as "screenshot.png" in a fresh temp folder. That folder is removed once
        /// the mail has been sent.
        /// </summary>
        public static DynValue SendMailWithScreenshotUsingConnection(MailConnection connection, string mailTo, string subject, string body, byte[] screenshot = null)
        {
            try
            {
                RuntimeApplication.Current.CheckAccess(RA.ScreenshotManager);

                string tempFile = CreateTempAttachmentPath("screenshot.png");

                if (screenshot == null)
                {
                    // The using block disposes the capture stream once its content is saved to the
                    // file.
                    using (var stream  = RuntimeApplication.Current.ScreenshotManager.CreatePngScreenshot())
                    {
                        RuntimeApplication.Current.ScreenshotManager.SaveScreenshotAsFile(tempFile, stream);
                    }
                }
                else
                {
                    RuntimeApplication.Current.ScreenshotManager.SaveScreenshotAsFile(tempFile, screenshot);
                }

                var smtp = new Smtp();
                var smtpServer = connection.Password.IsNullOrEmpty()
                    ? new SmtpServer(connection.ServerSMTP)
                    : new SmtpServer(connection.ServerSMTP, connection.UserName, CryptoBase.DecryptText(connection.Password));

                smtpServer.Port = connection.PortSMTP;
                smtpServer.SslMode = ToMailBeeSslMode(connection.SecureSocketOption);

                smtp.SmtpServers.Add(smtpServer);
                smtp.From.Email = connection.UserName;
                smtp.To.Add(mailTo);
                smtp.Subject = subject;
                smtp.BodyHtmlText = body;

                smtp.AddAttachment(tempFile);

                smtp.Send();

                Log.Info("Mail successfully sent to " + mailTo);

                DeleteTempAttachment(tempFile);
                return DynValue.NewBoolean(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to send mail to " + mailTo);
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// Decoding happens first, so malformed base64 throws before any temp folder exists and the
        /// method returns false. The attachment keeps fileName without its directories.
        /// </summary>
        public static DynValue SendMailWithAttachmentUsingConnection(MailConnection connection, string mailTo, string subject, string body, string base64Content, string fileName)
        {
            try
            {
                var bytes = Convert.FromBase64String(base64Content);

                string path = CreateTempAttachmentPath(fileName);
                File.WriteAllBytes(path, bytes);

                var smtp = new Smtp();
                var smtpServer = connection.Password.IsNullOrEmpty()
                    ? new SmtpServer(connection.ServerSMTP)
                    : new SmtpServer(connection.ServerSMTP, connection.UserName, CryptoBase.DecryptText(connection.Password));

                smtpServer.Port = connection.PortSMTP;
                smtpServer.SslMode = ToMailBeeSslMode(connection.SecureSocketOption);

                smtp.SmtpServers.Add(smtpServer);
                smtp.From.Email = connection.UserName;
                smtp.To.Add(mailTo);
                smtp.Subject = subject;
                smtp.BodyHtmlText = body;

                smtp.AddAttachment(path);

                smtp.Send();

                Log.Info("Mail with attachment successfully sent to " + mailTo);
                DeleteTempAttachment(path);
                return DynValue.NewBoolean(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to send mail with attachment to " + mailTo);
                return DynValue.NewBoolean(false);
            }
        }

        /// <summary>
        /// The secure-socket option collapses to on or off here: Auto and SslTls both enable SSL,
        /// unlike the three-way mapping in ToMailBeeSslMode.
        /// </summary>
        public static DynValue SendMailWithScreenshotInBodyUsingConnection(MailConnection connection, string mailTo, string subject, string body, byte[] screenshot = null)
        {
            try
            {
                RuntimeApplication.Current.CheckAccess(RA.ScreenshotManager);

                if (screenshot == null)
                {
                    using (var stream  = RuntimeApplication.Current.ScreenshotManager.CreatePngScreenshot())
                    {
                        // The bytes are taken out before the using block disposes the stream.
                        screenshot = stream.ToArray();
                    }
                }

                var message = CreateMailWithImageCid(
                    connection.UserName,
                    mailTo,
                    subject,
                    body,
                    screenshot);

                using (var client = new SmtpClient(connection.ServerSMTP, connection.PortSMTP))
                {
                    client.EnableSsl = connection.SecureSocketOption != MailSecureSocketOption.None;
                    client.Credentials = new NetworkCredential(connection.UserName, CryptoBase.DecryptText(connection.Password));
                    client.Send(message);
                }

                Log.Info("Mail with embedded screenshot successfully sent to " + mailTo);
                return DynValue.NewBoolean(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to send mail with screenshot.");
                return DynValue.NewBoolean(false);
            }
        }
    }
}
