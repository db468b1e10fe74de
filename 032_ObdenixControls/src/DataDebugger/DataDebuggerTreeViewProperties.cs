using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Controls.DataDebugger
{
    /// <summary>
    /// Owner type for the attached selection flag used on debugger tree containers.
    /// </summary>
    class DataDebuggerTreeViewProperties : DependencyObject
    {
        /// <summary>
        /// Registered without metadata, so the flag reads as false on every element until set. The
        /// bool cast in GetIgnoreIsSelectedFlag relies on that default rather than null.
        /// </summary>
        public static readonly DependencyProperty IgnoreIsSelectedFlagProperty =
            DependencyProperty.RegisterAttached("IgnoreIsSelectedFlag",
                typeof(bool), typeof(DataDebuggerTreeViewProperties));

        /// <summary>
        /// Gets a value that indicates whether the specified UIElement has the IgnoreIsSelectedFlag property set.
        /// </summary>
        /// <param name="element">The TreeView item</param>
        /// <returns>The value of the IgnoreIsSelectedFlag property</returns>
        public static bool GetIgnoreIsSelectedFlag(UIElement element)
        {
            return (bool)element.GetValue(IgnoreIsSelectedFlagProperty);
        }

        /// <summary>
        /// Sets a value that indicates whether the selection state of the specified UIElement is ignored. This is an attached property.
        /// </summary>
        /// <param name="element">The TreeView item.</param>
        /// <param name="value">True to ignore the selection state of this element; otherwise false.</param>
        public static void SetIgnoreIsSelectedFlag(UIElement element, bool value)
        {
            element.SetValue(IgnoreIsSelectedFlagProperty, value);
        }
    }
}
