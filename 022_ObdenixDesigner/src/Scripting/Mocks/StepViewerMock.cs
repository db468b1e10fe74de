using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// ModelSource takes a Global.get path string; ActiveColor is an HTML colour string.
    /// </summary>
    class StepViewerMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets the model source, use Global.get("0|MyHubName|0|Tablename") for example.
        /// </summary>
        [MockDisplay("Loc StepViewerInfo_ModelSource", "Loc StepViewerInfo_ModelSource_Script_Description")]
        public string ModelSource { get; set; }

        /// <summary>
        /// Gets or sets the color of the active step as HTML code.
        /// </summary>
        [MockDisplay("Loc StepViewerInfo_ActiveColor")]
        public string ActiveColor { get; set; }
    }
}
