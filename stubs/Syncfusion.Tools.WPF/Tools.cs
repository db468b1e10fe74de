// Stand-in for Syncfusion.Tools.WPF (Syncfusion tool controls; paid licence, not served): the
// extended tab control and tab item the code and XAML use, deriving from the WPF tab classes. No
// rendering of their own. No licence logic.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]

namespace Syncfusion.Windows.Tools.Controls
{
    public class SelectedItemChangedEventArgs(object newSelectedItem) : EventArgs
    {
        public object NewSelectedItem { get; } = newSelectedItem;
    }

    public class TabControlExt : TabControl
    {
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChangedEvent;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedItemChangedEvent?.Invoke(this, new SelectedItemChangedEventArgs(SelectedItem));
        }
    }

    public class TabItemExt : TabItem
    {
        public bool CanClose { get; set; }
    }

    /// <summary>A ribbon button that can stay selected (pressed) as a toggle.</summary>
    public class RibbonButton : Button
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(RibbonButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
    }
}
