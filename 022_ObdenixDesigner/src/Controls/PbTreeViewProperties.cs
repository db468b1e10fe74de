/*
 * Defines the attached boolean IgnoreIsSelectedFlag, false by default, with typed get and set
 * helpers for any UIElement; PbTreeViewItem sets it to true on some kinds of tree containers.
 */
using System.Windows;
using System.Windows.Controls;


namespace Obdenix.Designer.Controls;

internal class PbTreeViewProperties : DependencyObject
{
    #region IgnoreIsSelectedFlag

    public static readonly DependencyProperty IgnoreIsSelectedFlagProperty =
     DependencyProperty.RegisterAttached("IgnoreIsSelectedFlag", typeof(bool), typeof(PbTreeViewProperties));

    public static bool GetIgnoreIsSelectedFlag(UIElement element) => (bool)element.GetValue(IgnoreIsSelectedFlagProperty);
    public static void SetIgnoreIsSelectedFlag(UIElement element, bool value) => element.SetValue(IgnoreIsSelectedFlagProperty, value);

    #endregion
}
