using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    // No [MockBlock] attribute here - this is passed as method parameter and not to be used as property in another block.
    public class TextChangedRoutedEventArgsMock : RoutedEventArgsMock
    {
        /// <summary>
        /// Gets a value indicating whether this event was caused by an USB pointer (mouse) or a touch device
        /// </summary>
        public PointerDeviceTypeMock PointerDeviceType
        {
            // Getter only; handlers can read it but cannot change it.
            get;
        }
    }
}
