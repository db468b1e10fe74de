/*
 * Settable mail data: receiver, topic, body with an HTML flag, and an image.
 */
namespace Obdenix.HUB.Common.Models
{
    public class Mail
    {
        public string Receiver { get; set; }
        public string Topic { get; set; }
        public string Body { get; set; }
        public string Image { get; set; }
        public bool IsBodyHtml { get; set; }
    }
}
