/*
 * Lists the Microsoft Graph data source kinds: calendar, Teams, SharePoint lists and libraries,
 * Outlook, To Do and OneDrive.
 */
namespace Obdenix.Runtime
{
    public enum MicrosoftGraphDatasourceType
    {
        MicrosoftCalendar,
        MicrosoftTeams,
        MicrosoftSharepointLists,
        MicrosoftSharepointLibrary,
        MicrosoftOutlook,
        MicrosoftToDo,
        MicrosoftOneDrive
    }
}
