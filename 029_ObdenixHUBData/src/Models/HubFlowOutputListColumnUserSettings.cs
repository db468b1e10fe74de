/*
 * Stores one user's layout for one column of a hub flow output list: display index, width,
 * visibility, sort order and sort direction.
 */
#pragma warning disable CS8632
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models
{
    public class HubFlowOutputListColumnUserSettings
    {
        public int HubFlowOutputListColumnUserSettingId { get; set; }

        public int HubFlowOutputListId { get; set; }
        public virtual HubFlowOutputList HubFlowOutputList { get; set; }

        public int UserId { get; set; }
        public virtual User User { get; set; }

        public string ColumnName { get; set; }

        public int? DisplayIndex { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; }
        public int? SortOrder { get; set; }

        public bool SortDirection { get; set; }

        /// <summary>
        /// Returns true only when all four values match at once: no display index, width -1,
        /// visible and sort order -1; SortDirection is not checked. Width 120 gives false, and a
        /// null SortOrder also gives false because null never equals -1.
        /// </summary>
        public bool IsDefault()
        {
            return DisplayIndex == null && Width == -1 && Visible == true && SortOrder == -1;
        }
    }
}
