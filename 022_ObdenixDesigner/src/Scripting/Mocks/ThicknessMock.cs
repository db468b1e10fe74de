namespace Obdenix.Designer.Scripting.Mocks
{
    // No [MockBlock] attribute here - this is passed as method parameter and not to be used as property anywhere
    class ThicknessMock
    {
        /// <summary>
        /// Arguments are not stored; the overloads only document the uniform and per-side
        /// signatures.
        /// </summary>
        public ThicknessMock(double uniformLength)
        {
        }

        public ThicknessMock(double left, double top, double right, double bottom)
        {
        }

        /// <summary>
        /// The sides are separate settable properties, independent of the constructor arguments.
        /// </summary>
        public double Bottom { get; set; }

        public double Left { get; set; }

        public double Right { get; set; }

        public double Top { get; set; }
    }
}
