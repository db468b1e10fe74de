/*
 * Collects a new name for one Hub service. The constructor fills in the texts and preselects the
 * current name. Every text change asks ServiceRenamer.ValidateName about the name, and Rename
 * stays enabled only while it returns null. Rename then stores the trimmed text in NewName and
 * closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Input;
using Obdenix.Configurator.Services;
using Obdenix.Configurator.Windows;

namespace Obdenix.Configurator.Windows;

/// <summary>Dialog for renaming one Hub service.</summary>
public partial class RenameServiceDialog : Window
{
    private readonly string _currentName;
    private readonly string _installPath;
    private readonly string _exeName;

    /// <summary>The new service name, available once the user confirmed the rename.</summary>
    public string NewName { get; private set; }

    public RenameServiceDialog(Window owner, string productTitle, string currentName,
        string installPath, string exeName)
    {
        InitializeComponent();
        Owner = owner;
        _currentName = currentName;
        _installPath = installPath;
        _exeName = exeName;
        TitleText.Text = $"Rename the {productTitle} service";
        CurrentText.Text = $"Current name: {currentName}. Scripts, monitoring and anything else " +
                           "referring to the old name must be updated afterwards.";
        NameBox.Text = currentName;
        // Selecting all of the prefilled name lets the first keystroke replace it entirely.
        NameBox.Focus();
        NameBox.SelectAll();
    }

    private void Name_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // A null result means the name is acceptable; any other string is the message shown to the
        // user.
        string problem = ServiceRenamer.ValidateName(NameBox.Text, _currentName, _installPath, _exeName);
        ErrorText.Text = problem;
        ErrorText.Visibility = problem == null ? Visibility.Collapsed : Visibility.Visible;
        RenameButton.IsEnabled = problem == null;
    }

    private void Rename_Click(object sender, RoutedEventArgs e)
    {
        // Only the trimmed text reaches the caller, so surrounding spaces never become part of
        // NewName.
        NewName = NameBox.Text.Trim();
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    /// <summary>Drags the borderless window (clicks on the buttons are not eaten, as those are
    /// the direct targets, not this surrounding border).</summary>
    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove needs the left button held down; any exception it throws is swallowed so a drag
        // attempt does not crash the dialog.
        if (e.ChangedButton == MouseButton.Left)
            try { DragMove(); } catch { }
    }
}
