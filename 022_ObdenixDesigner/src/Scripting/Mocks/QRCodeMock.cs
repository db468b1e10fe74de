using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Value is a string here, not the double used by the gauges.
    /// </summary>
    class QRCodeMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets the value that is displayed in the QRCode
        /// </summary>        
        [MockDisplay("Loc _General_Value")]
        public string Value { get; set; }

      

    }

}
