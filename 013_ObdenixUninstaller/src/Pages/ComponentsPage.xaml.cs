/*
 * Shows one tickable entry per component in the uninstall manifest and turns the user's choice
 * into an uninstall run. Required components start ticked and locked, and the others start as the
 * manifest's default selection says. On Uninstall, the ticked Ids go first to the folder-removal
 * warning and then to the data-folder prompt. The Ids and the manifest are then handed to the
 * progress page. Cancel and the close button both shut the application down without changing
 * anything.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Uninstaller.Pages;

public partial class ComponentsPage : Page
{
    private readonly ZalveLix.Tasks.Models.UninstallManifest _manifest;

    private readonly System.Collections.Generic.List<ComponentVm> _components;

    private bool _started;

    public ComponentsPage(ZalveLix.Tasks.Models.UninstallManifest manifest)
    {
        InitializeComponent();

        _manifest = manifest;
        PageHost.Title = "Uninstall " + App.ProductName;

        // Required components are always ticked at start (DefaultSelected false, Required true
        // gives true), and their IsEnabled is false.
        _components = manifest.Components
            .Select(c => new ComponentVm
            {
                Id = c.Id,
                Title = c.Title,
                Description = c.Description,
                Warning = c.Warning,
                IsRequired = c.Required,
                IsChecked = c.DefaultSelected || c.Required,
            })
            .ToList();

        ComponentsList.ItemsSource = _components;
    }

    private void UninstallButton_Click(object sender, RoutedEventArgs e)
    {
        // Set only once both prompts have been answered, so a later click does nothing instead of
        // starting a second progress page.
        if (_started)
        {
            return;
        }

        var selected = _components
            .Where(c => c.IsChecked)
            .Select(c => c.Id)
            .ToList();

        // If the user backs out here, _started stays false, so they can change the ticks and press
        // Uninstall again.
        if (!Obdenix.Uninstaller.Services.FolderRemovalWarning.Confirm(_manifest, selected))
        {
            return;
        }

        // Asked after the folder warning, and the answer is kept on App for the later stages to
        // read.
        App.RemoveDataFolder = Obdenix.Uninstaller.Services.DataFolderRemovalPrompt.AskInteractive();
        _started = true;
        NavigationService?.Navigate(new ProgressPage(_manifest, selected));
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        System.Windows.Application.Current.Shutdown();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        System.Windows.Application.Current.Shutdown();
    }
}

/// <summary>
/// Row model for one component; WPF is told of each tick change so the checkbox and the warning
/// text update together.
/// </summary>
public class ComponentVm : System.ComponentModel.INotifyPropertyChanged
{
    private bool _isChecked;

    public string Id { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public string? Warning { get; init; }

    public bool IsRequired { get; init; }

    public bool IsEnabled => !IsRequired;

    /// <summary>
    /// For example, Id "tools" gives "UninstallerComponents_Check_tools".
    /// </summary>
    public string AutomationId => "UninstallerComponents_Check_" + Id;
    /// <summary>
    /// Each underscore is doubled, which is how WPF access-key text shows a literal underscore, so
    /// "a_b" becomes "a__b".
    /// </summary>
    public string AutomationName => (Title ?? string.Empty).Replace("_", "__");

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            // Skips the change events when the value is unchanged.
            if (_isChecked == value)
            {
                return;
            }

            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
            // ShowWarning is derived from IsChecked, so it has to be announced as well.
            OnPropertyChanged(nameof(ShowWarning));
        }
    }

    /// <summary>Shown only while this one is selected — unticked, the warning stays out of the way.</summary>
    public bool ShowWarning => IsChecked && !string.IsNullOrWhiteSpace(Warning);

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
}
