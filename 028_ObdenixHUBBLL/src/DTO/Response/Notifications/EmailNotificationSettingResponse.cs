using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.Notifications
{
    /// <summary>
    /// API response object to transport the settings for a user groups email notifications.
    /// </summary>
    public class EmailNotificationSettingResponse
    {               
        public int EmailNotificationSettingId { get; set; }
        public string EmailAddress { get; set; }
        public int UserGroupId { get; set; }
        public bool IsEnabled { get; set;}

        /// <summary>
        /// Constructor using a database email notification setting object.
        /// </summary>
        public EmailNotificationSettingResponse(EmailNotificationSetting emailNotificationSetting)
        {
            // This is a field-by-field copy of the database object. A null setting argument throws
            // before anything is assigned.
            EmailNotificationSettingId = emailNotificationSetting.EmailNotificationSettingId;
            EmailAddress = emailNotificationSetting.EmailAddress;
            UserGroupId = emailNotificationSetting.UserGroupId;
            IsEnabled = emailNotificationSetting.IsEnabled;            
        }        
    }    
}
