using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// The snippet inserts the lowercase call updatefilters(), as given in its snippet argument.
    /// </summary>
    class PowerBiTileMock : FrameworkElementMock
    {
        /// <summary>
        /// Updates the filter of the Power BI tile with the last provided filters
        /// </summary>
        [MockMethodSnippet("Loc PowerBiTileMock_UpdateFilter", "Loc PowerBiTileMock_UpdateFilterDesc", "updatefilters()", "", "", ReturnType.Void)]
        public void UpdateFilters()
        {

        }

        /// <summary>
        /// Gets or sets the refresh time of the Power BI tile
        /// </summary>
        [MockDisplay("Loc _General_RefreshTime")]
        public double RefreshTime { get; set; }

        /// <summary>
        /// Gets or sets which page of the Power BI tile is to be displayed
        /// </summary>
        [MockDisplay("Loc _General_ReportPage")]
        public double ReportPage { get; set; }
    }
}
