using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// IsEnabled defaults to false, as for other bool properties.
    /// </summary>
    class ToggleSwitchMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets a value indicating whether the control is toggled.
        /// </summary>        
        [MockDisplay("Loc _General_IsOn")]
        public bool IsOn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the control is enabled
        /// </summary>
        [MockDisplay("Loc _General_IsEnabled")]
        public bool IsEnabled { get; set; }
    }
}
