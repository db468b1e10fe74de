using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Interval is in milliseconds, as the property summary states.
    /// </summary>
    class PhotoFrameMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets the interval in milliseconds in which the PhotoFrame switches to the next image.
        /// </summary>
        [MockDisplay("Loc _General_Interval")]
        public double Interval { get; set; }


        /// <summary>
        /// Gets or sets the source of the PhotoFrame control - this can be a web address or a folder on the remote device.
        /// </summary>        
        [MockDisplay("Loc _General_Source")]
        public string Source { get; set; }
    }
}
