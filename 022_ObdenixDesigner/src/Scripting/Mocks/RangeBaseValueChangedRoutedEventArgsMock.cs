using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    // No [MockBlock] attribute here - this is passed as method parameter and not to be used as property in another block.
    public class RangeBaseValueChangedRoutedEventArgsMock : RoutedEventArgsMock
    {
  
        /// <summary>
        /// Gets the new Value
        /// </summary>
        public double NewValue
        {
            // Both values have only a getter, so event handlers can read them but not assign them.
            get;
        }

        /// <summary>
        /// Gets the old Value
        /// </summary>
        public double OldValue
        {
            get;
        }
    }
}
