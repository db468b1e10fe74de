using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    // No [MockBlock] attribute here - this is passed as method parameter and not to be used as property in another block.
    class SolidColorBrushMock
    {
        /// <summary>
        /// The parameterless constructor keeps the default new ColorMock, so Color is not null
        /// after construction.
        /// </summary>
        public SolidColorBrushMock()
        {

        }

        public SolidColorBrushMock(ColorMock color)
        {
            Color = color;
        }

        public ColorMock Color { get; set; } = new ColorMock();

        /// <summary>
        /// Text output is that of the colour.
        /// </summary>
        public override string ToString()
        {
            return Color.ToString();
        }
    }
}
