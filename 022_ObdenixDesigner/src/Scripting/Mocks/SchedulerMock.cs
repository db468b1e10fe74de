using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// The NavigateToDate snippet passes the date as an ISO-8601 string, matching what SelectedDate
    /// accepts.
    /// </summary>
    class SchedulerMock : FrameworkElementMock
    {
        [MockMethodSnippet("Loc SchedulerMock_Refresh", "Loc SchedulerMock_RefreshDescription", "refresh()", "", "", ReturnType.Void)]
        public void Refresh()
        {
        }

        /// <summary>
        /// date is a string in the same form as the sample in the snippet.
        /// </summary>
        [MockMethodSnippet("Loc SchedulerMock_NavigateToDate", "Loc SchedulerMock_NavigateToDateDescription", "navigatetodate('2024-01-01')", "", "", ReturnType.Void)]
        public void NavigateToDate(string date)
        {
        }

        /// <summary>
        /// Gets or sets the datasource for scheduler events, the structure is: ID, Start (Date), End (Date), Summary, Description, Color, Location, Resource (only used for resourceview)
        /// </summary>        
        [MockDisplay("Loc _General_DataSource")]
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the view type of the scheduler (Day, Week or Month).
        /// </summary>
        [MockDisplay("Loc SchedulerInfo_ViewType")]
        [MockListValues(ValueList = new string[] {"Day", "Week", "Month" } )]
        public string ViewType { get; set; }

        /// <summary>
        /// Gets or sets the selected date of the scheduler, can be set by using ISO-8601 Strings and DateTime of Obdenix
        /// </summary>        
        [MockDisplay("Loc _General_SelectedDate")]
        public string SelectedDate { get; set; }

        /// <summary>
        /// Gets or sets the color of the border around the scheduler
        /// </summary>
        [MockDisplay("Loc _General_BorderColor")]
        public SolidColorBrushMock BorderBrush { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// Gets or sets the control's background color
        /// </summary>		        
        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();
    }
}
