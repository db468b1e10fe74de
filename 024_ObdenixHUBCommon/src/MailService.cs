/*
 * Sends a Mail model over SMTP with System.Net.Mail, either with caller-supplied settings or with
 * a fixed default host, port and account.
 */
using Obdenix.HUB.Common.Models;

using System.Net;
using System.Net.Mail;

namespace Obdenix.HUB.Common
{
    public static class MailService
    {
        public static void SendMailWithDefaultSmtp(Mail mail)
        {
            var defaultSmtpHost = "smtp.office365.com";
            var defaultSmtpPort = 587;
            var defaultSmtpUsername = "mail@mailer.example";
            var defaultSmtpPassword = "SMTP_PASSWORD_PLACEHOLDER";
            SendMail(mail, defaultSmtpHost, defaultSmtpPort, defaultSmtpUsername, defaultSmtpPassword);
        }

        public static void SendMail(Mail mail, string smtpHost, int smtpPort, string smtpUsername, string smtpPassword)
        {
            // The SMTP username doubles as the sender address, so it must be a valid email
            // address; MailAddress throws FormatException otherwise, as it does for an invalid
            // receiver.
            var receiverMailAddress = new MailAddress(mail.Receiver);
            var smtpMailAddress = new MailAddress(smtpUsername);

            var mailMessage = new MailMessage(smtpMailAddress, receiverMailAddress)
            {
                Subject = mail.Topic,
                Body = mail.Body,
                IsBodyHtml = mail.IsBodyHtml
            };

            using (var client = new SmtpClient())
            {
                client.Host = smtpHost;
                client.Port = smtpPort;
                client.Credentials = new NetworkCredential(smtpUsername, smtpPassword);
                // SSL is always on; on port 587 SmtpClient upgrades the plain connection with
                // STARTTLS.
                client.EnableSsl = true;
                client.Send(mailMessage);
            }
        }
    }
}
