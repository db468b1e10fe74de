using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.Notifications
{
    /// <summary>
    /// API response object to transport infos about a notification.
    /// </summary>
    public class NotificationItemResponse
    {
        /// <summary>
        /// The database and html id of the notification to identify the record.
        /// </summary>
        public int NotificationID { get; set; }

        /// <summary>
        /// A descriptive text explaining the issue that this notification is about. 
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The priority allows you to sort the notifications by importance to the receiver.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// The name of the device that this notification was created for.
        /// </summary>
        public string BoxName { get; set; }

        /// <summary>
        /// The request url of the box that this notification was created for.
        /// </summary>
        public string BoxRequestUrl { get; set; }

        /// <summary>
        /// The external string identify the device that this notification was created for.
        /// </summary>
        public string BoxDeviceId { get; set; }

        /// <summary>
        /// Was the issue this notification is about solved?
        /// </summary>
        public bool Solved { get; set; }

        /// <summary>
        /// The create date of the notification.
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// The url of the box.
        /// </summary>
        public string BoxPageUrl { get; set; }

        /// <summary>
        /// Constructor using a database notification object.
        /// </summary>
        public NotificationItemResponse(Notification dbModel)
        {
            this.NotificationID = dbModel.NotificationId;
            this.Description = dbModel.Description;
            this.Priority = dbModel.Priority;
            this.BoxName = dbModel.BoxName;
            this.BoxRequestUrl = dbModel.BoxRequestUrl;
            this.BoxDeviceId = dbModel.BoxDeviceId;
            this.Solved = dbModel.Solved;
            this.CreateTime = dbModel.CreateTime;
            this.BoxPageUrl = "https://" + BoxName + ":40405";
        }

        /// <summary>
        /// Empty Constructor
        /// </summary>
        public NotificationItemResponse()
        {

        }
    }
}
