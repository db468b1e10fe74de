/*
 * Defines the designer's routed commands as static instances that bindings and handlers can share:
 * Preview on F5 and Create Component on Ctrl+Q.
 */
using System.Windows.Input;

namespace Obdenix.Designer
{
    internal static class DesignerApplicationCommands
    {
        public static RoutedUICommand Preview { get; }
        public static RoutedUICommand CreateComponent { get; }

        /// <summary>
        /// The static constructor creates both commands before first use; each command's name is
        /// its property name, and its owner type is this class.
        /// </summary>
        static DesignerApplicationCommands()
        {
            Preview = new RoutedUICommand(
                "Start Preview",
                nameof(Preview),
                typeof(DesignerApplicationCommands),
                new InputGestureCollection
                {
                    new KeyGesture(Key.F5, ModifierKeys.None, "F5"),
                });
            CreateComponent = new RoutedUICommand(
                "Create Component",
                nameof(CreateComponent),
                typeof(DesignerApplicationCommands),
                new InputGestureCollection
                {
                    new KeyGesture(Key.Q, ModifierKeys.Control, "Ctrl+Q"),
                });
        }
    }
}
