/*
 * Lists seven Microsoft Graph data source kinds, 0 to 6, each with a Display name key. SharePoint
 * library and OneDrive use FileSourceType_ keys while the others use General_ keys.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Obdenix.Designer.Helpers
{
    public enum MicrosoftGraphDatasourceType
    {
        [Display(Name = "General_Calendar")]
        MicrosoftCalendar = 0,
        [Display(Name = "General_Teams")]
        MicrosoftTeams = 1,
        [Display(Name = "General_SharepointList")]
        MicrosoftSharepointLists = 2,
        [Display(Name = "FileSourceType_SharePoint")]
        MicrosoftSharepointLibrary = 3,
        [Display(Name = "General_Outlook")]
        MicrosoftOutlook = 4,
        [Display(Name = "General_To_Do")]
        MicrosoftToDo = 5,
        [Display(Name = "FileSourceType_OneDrive")]
        MicrosoftOneDrive = 6,
    }
}
