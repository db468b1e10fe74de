/*
 * Holds one named setting as a string value, with a type name and description stored beside it.
 */
#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class Setting
    {
        public int SettingId { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
        public string SettingType { get; set; }
        public string SettingDescription { get; set; }
    }
}
