/*
 * Holds VoIP account, provider, caller name and STUN server settings as plain properties.
 */
namespace Obdenix.Common.Models
{
    public class VoipSettingsModel
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string VoipProvider { get; set; }

        public string CallerName { get; set; }

        public string STUNServer { get; set; }
    }
}
