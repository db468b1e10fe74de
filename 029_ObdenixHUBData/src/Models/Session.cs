/*
 * Records a user's login session with a GUID key, creation and expiry times, the user's id and
 * name, and an optional logout time.
 */
using System;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class Session
    {
        public long SessionId { get; set; }
        public DateTime CreateTime { get; set; }
        public Guid SessionKey { get; set; }
        public DateTime Expires { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public DateTime? LogoutTime { get; set; }

        public virtual User User { get; set; }
    }
}
