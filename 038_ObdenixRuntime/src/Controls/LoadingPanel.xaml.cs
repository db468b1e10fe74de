/*
 * A user control that displays a version string: the Version dependency property pushes each new
 * value into the VersionBlock text element, so setting it from code or a binding updates the
 * display.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls;

public partial class LoadingPanel : UserControl
{
    public static readonly DependencyProperty VersionProperty = DependencyProperty.Register(
        "Version", typeof(string), typeof(LoadingPanel), new PropertyMetadata("", OnVersionChanged));

    public string Version
    {
        get => (string) GetValue(VersionProperty);
        set => SetValue(VersionProperty, value);
    }

    /// <summary>
    /// Dependency property metadata needs a static callback, so this one forwards the change to the
    /// instance method when the changed object is a LoadingPanel.
    /// </summary>
    private static void OnVersionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as LoadingPanel)?.OnVersionChanged(e);
    }
    
    private void OnVersionChanged(DependencyPropertyChangedEventArgs e)
    {
        // Setting Version to null leaves VersionBlock empty.
        VersionBlock.Text = e.NewValue?.ToString() ?? "";
    }
    
    public LoadingPanel()
    {
        InitializeComponent();
    }
}
