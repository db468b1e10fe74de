  using Obdenix.Designer.Core;
namespace Obdenix.Designer.Scripting.Mocks
{
    // No [MockBlock] attribute here - this is passed as method parameter and not to be used as property in another block.
    public class RoutedEventArgsMock
    {
    }
}
