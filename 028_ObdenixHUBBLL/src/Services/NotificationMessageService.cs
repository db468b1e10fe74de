/*
 * Sends the e-mails queued for one notification. SendNotification opens its own database context,
 * reads the alert SMTP settings, and then walks the notification's e-mail rows, sending each row
 * that has not yet succeeded. Each mail goes either through the SMTP server named in the settings
 * or through the default sender. The outcome of each attempt (success flag, retry count or error
 * text) is saved straight afterwards, so a failing address does not stop the remaining rows. The
 * file also declares two plain models: one holding text, action and tags, and one that copies a
 * Notification's fields.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;



namespace Obdenix.HUB.BLL.Services
{
    public class NotificationMessageService : INotificationMessageService
    {
        private readonly string _connectionString;
        private string _notificationApiUrl;
        private string notificationApiUrl;
        /// <summary>
        /// Builds a new SQL Server context with the retry policy on every read. Each caller
        /// therefore owns the instance it gets and must dispose it; SendNotification does so with
        /// await using.
        /// </summary>
        private ObdenixHubDataBaseContext DBContext
        {
            get
            {
                var optionsBuilder =
                        new DbContextOptionsBuilder<ObdenixHubDataBaseContext>();

                optionsBuilder.UseSqlServer(_connectionString, SqlServerRetryPolicy.Configure);

                return new ObdenixHubDataBaseContext(optionsBuilder.Options);
            }
        }

        public NotificationMessageService(string connectionString)
        {
            // Kept so that every DBContext read can build a fresh context from it.
            _connectionString = connectionString;
            notificationApiUrl = "https://notifications-api.example/api/notifications/requests";

        }
        public async Task SendNotification(int notificationId)
        {
            // A private context means its saves commit only the e-mail rows changed in this
            // method.
            await using (var context = this.DBContext)
            {

                // The repository wrapper is built on this same context, which is what lets
                // context.SaveChangesAsync below persist changes made to the entities it loads.
                var obdenixDatabase = new ObdenixHUBDatabase(context);

                bool useCustomSmtp = false;
                var alertsCustomSmtpEnabled = await context.Settings.FirstOrDefaultAsync(p => p.SettingName == "AlertsSMTPServer");
                var alertsSmtpServer = alertsCustomSmtpEnabled?.SettingValue;

                var alertsSmtpPort = await context.Settings.FirstOrDefaultAsync(p => p.SettingName == "AlertsSMTPServerPort");
                var alertsSmtpPortStr = alertsSmtpPort?.SettingValue;

                var alertsSmtpUser = await context.Settings.FirstOrDefaultAsync(p => p.SettingName == "AlertsSMTPServerUserName");
                var alertsSmtpUserName = alertsSmtpUser?.SettingValue;

                var alertsSmtpPasss = await context.Settings.FirstOrDefaultAsync(p => p.SettingName == "AlertsSMTPServerPassword");
                var alertsSmtpPassword = alertsSmtpPasss?.SettingValue;

                // Custom SMTP needs both a server and a user name, while the port and password may
                // be blank. If either of the first two is missing, every mail goes through the
                // default sender.
                useCustomSmtp = !string.IsNullOrWhiteSpace(alertsSmtpServer) && !string.IsNullOrWhiteSpace(alertsSmtpUserName);
                var emailNotifications = await obdenixDatabase.NotificationRepository.GetEmailNotificationsAsync(notificationId);
                foreach (EmailNotification emailNot in emailNotifications)
                {
                    // Rows already marked as sent are skipped, so a repeated call for the same
                    // notification does not mail them twice.
                    if (emailNot.SendResult == false)
                    {
                        try
                        {
                            var emailNotiificationSetting = await obdenixDatabase.EmailNotificationSettingRepository.GetAsync(emailNot.EmailNotificationSettingId);

                            // Priority 0 gives Info, 1 gives Warning, and any other value gives
                            // Problem. For example, priority 2 on box Pump3 yields "Problem /
                            // Error from Pump3".
                            var subject = (emailNot.Notification.Priority == 0 ? "Info" : (emailNot.Notification.Priority == 1 ? "Warning" : "Problem")) + " / Error from " + emailNot.Notification.BoxName;
                            var uri = new Uri(emailNot.Notification.BoxRequestUrl);
                            var boxalert = uri.GetLeftPart(UriPartial.Authority) + "/alerts";

                            var body = $@"<body>
                                      <p>{emailNot.Notification.CreateTime.ToString()}</p>
                                      <p>{emailNot.Notification.Description}</p>
                                      <p>{boxalert}</p>
                                    </body>";

                            Mail mail = new Mail() { IsBodyHtml = true, Body = body, Topic = subject, Receiver = emailNotiificationSetting.EmailAddress };
                            if (useCustomSmtp)
                            {
                                // A missing or non-numeric port leaves alertsSmtpPortNumber at 0,
                                // which is passed on unchanged.
                                int.TryParse(alertsSmtpPortStr, out int alertsSmtpPortNumber);
                                Obdenix.HUB.Common.MailService.SendMail(mail, alertsSmtpServer, alertsSmtpPortNumber, alertsSmtpUserName, alertsSmtpPassword);
                            }
                            else
                            {
                                Obdenix.HUB.Common.MailService.SendMailWithDefaultSmtp(mail);
                            }


                            // SendRetries is set to 1 rather than incremented, here and in the
                            // catch below.
                            emailNot.SendResult = true;
                            emailNot.SendRetries = 1;
                            // Saving inside the loop commits each row's result before the next
                            // mail is tried.
                            await context.SaveChangesAsync();

                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, ex.Message);
                            // SendResult stays false, so the filter above does not skip this row
                            // on a later call for the same notification.
                            emailNot.SendErrorMessage = ex.Message + " - " + ex.StackTrace;
                            emailNot.SendRetries = 1;
                            await context.SaveChangesAsync();

                        }
                    }
                }
            }
        }
    }
    public class NotificationRequestModel
    {
        public string Text { get; set; }
        public string Action { get; set; }
        public List<string> Tags { get; set; }
    }
    public class NotificationRequestActionModel
    {
        /// <summary>
        /// Copies the notification field by field and turns NotificationGuid into its string form
        /// for NotificationID.
        /// </summary>
        public NotificationRequestActionModel(Notification notification)
        {
            Description = notification.Description;
            Priority = notification.Priority;
            BoxName = notification.BoxName;
            BoxRequestUrl = notification.BoxRequestUrl;
            BoxDeviceID = notification.BoxDeviceId;
            Solved = notification.Solved;
            CreateTime = notification.CreateTime;
            NotificationID = notification.NotificationGuid.ToString();
        }
        public string NotificationID { get; set; }
        public string Description { get; set; }
        public int Priority { get; set; } // 0 = Info;  1 = Warning;  2 = Problem
        public string BoxName { get; set; }
        public string BoxRequestUrl { get; set; }
        public string BoxDeviceID { get; set; }
        public bool Solved { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
