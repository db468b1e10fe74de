/*
 * Sends HTML email through the MailBee SMTP component, with each call supplying its own server,
 * port, credentials and sender address.
 */
using MailBee;
using MailBee.SmtpMail;
using System;


namespace Obdenix.HUB.Common
{
    public static class MailManager
    {
        /// <summary>
        /// Runs once before the class is first used, so the license key is set before any Smtp
        /// object is created.
        /// </summary>
        static MailManager()
        {
            Global.LicenseKey = "YOUR_MAILBEE_LICENSE_KEY";
        }

        public static void SendEmail(string to, string subject, string body, string smtpServer, int smtpPort, string smtpUsername, string smtpPassword, string smtpFromEmail)
        {
            try
            {
                Smtp smtp = new Smtp();

                SmtpServer server1 = new SmtpServer(smtpServer,
                 smtpUsername, smtpPassword)
                {
                    Port = smtpPort
                };
                smtp.SmtpServers.Add(server1);

                smtp.From.Email = smtpFromEmail;

                smtp.To.Add(to);
                smtp.Subject = subject;
                smtp.BodyHtmlText = body;

                // Any exception from connecting or sending reaches the caller unchanged.
                smtp.Send();
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
