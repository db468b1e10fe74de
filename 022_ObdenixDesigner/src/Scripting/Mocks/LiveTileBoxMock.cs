using System;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Two ShowTile overloads, one by index and one by title, each get their own snippet entry so
    /// the editor can offer both.
    /// </summary>
    class LiveTileBoxMock : ContainerControlMock
    {
        [MockMethodSnippet("Loc LiveTileBoxMock_ShowTile_index_", "Loc _General_ShowsTheDefinedTile_", "showtile(0)", "", "", ReturnType.Void)]
        public void ShowTile(int index)
        {

        }

        [MockMethodSnippet("Loc LiveTileBoxMock_ShowTile_title_", "Loc _General_ShowsTheDefinedTile_", "showtile('Title')", "", "", ReturnType.Void)]
        public void ShowTile(string title)
        {

        }

        /// <summary>
        /// The current tile which is displayed
        /// </summary>
        [MockDisplay("Loc LiveTileBoxMock_CurrentTile")]
        public int CurrentTile { get; }

        /// <summary>
        /// Gets or sets the minimum duration before the next tile refresh with the actual layout - will take longer if the next tile isn't completely refreshed 
        /// </summary>
        [MockDisplay("Loc LiveTileBoxMock_Duration")]
        public int Duration { get; set; } = 3000;
    }
}
