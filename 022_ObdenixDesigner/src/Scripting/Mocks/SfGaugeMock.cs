using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Shared base for the circular and linear gauges; each brush starts as its own new instance.
    /// </summary>
    class SfGaugeMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets the minimum value of the gauge
        /// </summary>        
        [MockDisplay("Loc _General_Minimum")]
        public double Minimum { get; set; }

        /// <summary>
        /// Gets or sets the maximum value of the gauge
        /// </summary>
        [MockDisplay("Loc _General_Maximum")]
        public double Maximum { get; set; }
        
        /// <summary>
        /// Gets or sets the current value of the gauge
        /// </summary>        
        [MockDisplay("Loc _General_Value")]
        public double Value { get; set; }

        /// <summary>
        /// Gets or sets the color of the gauge's empty bar (aka "AlternateRange")
        /// </summary>
        [MockDisplay("Loc _General_EmptyBarColor")]
        public SolidColorBrushMock EmptyBarBrush{ get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// Gets or sets the color of the gauge's filled bar
        /// </summary>
        [MockDisplay("Loc _General_FilledBarColor")]
        public SolidColorBrushMock FilledBarBrush { get; set; } = new SolidColorBrushMock();
    }
}
