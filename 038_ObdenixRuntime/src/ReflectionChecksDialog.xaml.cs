using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime;

/// <summary>
/// Adds a window that displays a list of reflection checks messages.
/// </summary>
public partial class ReflectionChecksDialog
{
    internal ReflectionChecksDialog()
    {
        this.InitializeComponent();
    }
        
    /// <summary>
    /// Initializes a new instance of the ReflectionChecksDialog class.
    /// </summary>
    /// <param name="messages">The collection of reflection checks messages being displayed.</param>
    internal ReflectionChecksDialog(ReflectionCheckCollection messages)
        : this()
    {
        // A null collection leaves ItemsSource unset, so the list shows nothing.
        if (messages != null)
        {
            this.MessagesGrid.ItemsSource = messages;
        }
    }
        
    /// <summary>
    /// Executed as a response to the user pressing the Ok button.
    /// </summary>
    /// <param name="sender">The {Ok} button.</param>
    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes a window shown with ShowDialog and becomes its return value;
        // it throws if the window was not shown modally.
        this.DialogResult = true;
    }
    
    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
    }
}
