using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Only the value is added to the inherited members.
    /// </summary>
    class SliderMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets the Slider value
        /// </summary>        
        [MockDisplay("Loc _General_Value")]
        public double Value { get; set; }
    }
}
