using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Background, BorderBrush and BorderThickness are hidden from the lists, so Fill, Stroke and
    /// StrokeThickness are the shape members shown for a path.
    /// </summary>
    class PathMock : ShapeMock
    {
         
        [MockMemberIgnore, MockBlockMemberIgnore]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();

        [MockMemberIgnore, MockBlockMemberIgnore]
        public SolidColorBrushMock BorderBrush { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// Gets or sets the color of the control's interior
        /// </summary>
    
        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Fill { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// Gets or sets the color of the control's border
        /// </summary>        
        [MockDisplay("Loc _General_BorderColor")]
        public SolidColorBrushMock Stroke { get; set; } = new SolidColorBrushMock();


        /// <summary>
        /// Gets or sets the width of the control's border
        /// </summary>
      
        [MockMemberIgnore, MockBlockMemberIgnore]
        public double BorderThickness { get; set; }


        /// <summary>
        /// Gets or sets the thickness of the control's border
        /// </summary>
        [MockDisplay("Loc _General_BorderSize")]
        public double StrokeThickness { get; set; }

    }
}
