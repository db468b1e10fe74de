using System;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// A ObdenixLink user token is linked to a Hub user. Only licensed users can
    /// get a ObdenixLink user token, typically via OAuth token login.
    /// Every user can have one or multiple tokens, e.g. one for each device.
    /// This token is used by licensed devices to access ObdenixLink instances
    /// any licensed user has access to. If the user gets unlicensed, the token cannot be used anymore.
    /// Later, there may also be tokens for CLI access.
    /// </summary>
    public partial class ObdenixLinkUserToken
    {
        /// <summary>
        /// Tokens are many-per-user, so UserId is not unique here.
        /// </summary>
        public int ObdenixLinkUserTokenId { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// The secret presented by devices. Once the user is unlicensed it must be refused, as
        /// stated above.
        /// </summary>
        public string TokenKey { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// LastSeen, LastIpAddress and LastUserAgent record only the most recent use of the token.
        /// </summary>
        public DateTime LastSeen { get; set; }
        public string LastIpAddress { get; set; }
        public string LastUserAgent { get; set; }

        public virtual User User { get; set; }
    }
}
