using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Value is typed as object, so it can hold any script value.
    /// </summary>
    class SignalBlockMock : FrameworkElementMock
    {        
        /// <summary>
        /// Gets or sets the value of the signal
        /// </summary>        
        [MockDisplay("Loc _General_Value")]
        public object Value { get; set; }
    }
}
