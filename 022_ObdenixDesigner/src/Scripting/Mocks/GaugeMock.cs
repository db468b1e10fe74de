using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class GaugeMock : FrameworkElementMock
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
        /// /// Gets or sets the color of the gauge's scale
        /// </summary>
        [MockDisplay("Loc GaugeMock_SacleColor")]
        public SolidColorBrushMock ScaleBrush { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// /// Gets or sets the color of the gauge's scale tick
        /// </summary>
        [MockDisplay("Loc GaugeMock_ScaleTickColor")]
        public SolidColorBrushMock ScaleTickBrush { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// /// Gets or sets the color of the gauge's unit
        /// </summary>
        [MockDisplay("Loc GaugeMock_UnitColor")]
        public SolidColorBrushMock UnitBrush { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// Gets or sets the numeric string format
        /// </summary>
        [MockDisplay("Loc GaugeMock_ValueStringFormat")]
        public string ValueStringFormat { get; }

        /// <summary>
        /// /// Gets or sets the color of the gauge's trail
        /// </summary>
        [MockDisplay("Loc GaugeMock_TailColor")]
        public SolidColorBrushMock TrailBrush { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// /// Gets or sets the color of the gauge's tick
        /// </summary>
        [MockDisplay("Loc _General_TickColor")]
        public SolidColorBrushMock TickBrush { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// /// Gets or sets the color of the gauge's needle/pointer
        /// </summary>
        [MockDisplay("Loc _General_NeedleColor")]
        public SolidColorBrushMock NeedleBrush { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// Gets or sets the unit string of the value
        /// </summary>
        [MockDisplay("Loc _General_Unit")]
        public string Unit { get; }

        /// <summary>
        /// /// Gets or sets the thickness of the scale
        /// </summary>
        [MockDisplay("Loc GaugeMock_ScaleWidth")]
        public double ScaleWidth { get; }
    }
}
