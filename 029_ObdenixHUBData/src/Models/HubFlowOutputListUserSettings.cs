/*
 * Stores one user's saved view of a HubFlow output list: an optional rows-per-page value and a
 * filter held as JSON text.
 */
#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class HubFlowOutputListUserSettings
    {
        public int HubFlowOutputListUserSettingId { get; set; }
        public int HubFlowOutputListId { get; set; }
        public int UserId { get; set; }
        public int? RowsPerPage { get; set; }
        public string FilterJson { get; set; }

        public virtual HubFlowOutputList HubFlowOutputList { get; set; }
        public virtual User User { get; set; }
    }
}
