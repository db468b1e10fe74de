using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Obdenix.Designer.Views.Administration;

/// <summary>
/// View model for selecting a display resolution and refresh rate of the box
/// </summary>
public class DisplayResolutionViewModel : INotifyPropertyChanged
{
    public List<DisplayResolution> AllResolutions { get; set; }
    public List<ResolutionGroup> UniqueResolutions { get; set; }
    /// <summary>
    /// This is recomputed on every read: the distinct rates for the selected width and height, in
    /// ascending order. It is empty when nothing is selected.
    /// </summary>
    public List<uint> AvailableRefreshRates => AllResolutions
        .Where(r => r.Width == SelectedResolution?.Width && r.Height == SelectedResolution?.Height)
        .Select(r => r.RefreshRate).Distinct().OrderBy(h => h).ToList();

    private ResolutionGroup _selectedResolution;
    public ResolutionGroup SelectedResolution
    {
        get => _selectedResolution;
        set
        {
            // This is a reference comparison, so assigning the same group instance again does not
            // reset the rate.
            if (_selectedResolution != value)
            {
                _selectedResolution = value;
                OnPropertyChanged();
                // This is raised before the rate is reset, so the rate combo box holds the new
                // list when SelectedRefreshRate changes.
                OnPropertyChanged(nameof(AvailableRefreshRates));
                // 60 Hz is preferred when offered, otherwise the lowest rate. For example, {50,
                // 75} gives 50, and an empty list gives 0.
                SelectedRefreshRate = AvailableRefreshRates.Contains(60) ? 60 : AvailableRefreshRates.FirstOrDefault();
            }
        }
    }

    private uint _selectedRefreshRate;
    public uint SelectedRefreshRate
    {
        get => _selectedRefreshRate;
        set
        {
            if (_selectedRefreshRate != value)
            {
                _selectedRefreshRate = value;
                OnPropertyChanged();
            }
        }
    }

    public DisplayResolutionViewModel(DisplayResolutionResponse response)
    {
        AllResolutions = response.SupportedResolutions;
        // Entries are grouped by size, so 1920 × 1080 at both 50 and 60 Hz appears once.
        UniqueResolutions = AllResolutions.GroupBy(r => new { r.Width, r.Height })
            .Select(g => new ResolutionGroup { Width = g.Key.Width, Height = g.Key.Height, DisplayText = $"{g.Key.Width} × {g.Key.Height}" }).ToList();

        // Setting the resolution resets the rate to its default. The next line must come after it
        // to restore the device's current rate. If no group matches, the selection is null.
        SelectedResolution = UniqueResolutions.FirstOrDefault(r => r.Width == response.PrimaryResolution.Width && r.Height == response.PrimaryResolution.Height);
        SelectedRefreshRate = response.PrimaryResolution.RefreshRate;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string name = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

public class ResolutionGroup
{
    public uint Width { get; set; }
    public uint Height { get; set; }
    public string DisplayText { get; set; }
}
