using System;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Designer.Core;

/// <summary>
/// What a start-page template is for: a use case or a script.
/// </summary>
public enum ObdenixTemplateCategory
{
    UseCase,
    Script
}

/// <summary>
/// A card on the start page: a sample template, or a recently opened file.
/// </summary>
public class ObdenixTemplate : NotifyableObject
{
    private string _name;
    private string _title;
    private string _description;
    private ImageSource _cardImage;

    /// <summary>
    /// The template's reference name (for a sample, the file it is created from).
    /// </summary>
    public string Name
    {
        get => _name;
        set => SetProperty(value, ref _name, nameof(Name));
    }

    public string Title
    {
        get => _title;
        set => SetProperty(value, ref _title, nameof(Title));
    }

    public string Description
    {
        get => _description;
        set => SetProperty(value, ref _description, nameof(Description));
    }

    public ImageSource CardImage
    {
        get => _cardImage;
        set => SetProperty(value, ref _cardImage, nameof(CardImage));
    }

    public ObdenixTemplateCategory Category { get; set; }

    /// <summary>
    /// Comma-separated filter tags of a use-case template.
    /// </summary>
    public string SubCategory { get; set; }

    /// <summary>
    /// Sort weight among the samples.
    /// </summary>
    public int Weight { get; set; }

    public bool CanDelete { get; set; } = true;

    public ICommand ApplyCommand { get; set; }

    public TreeViewNodeItem TreeViewItem { get; set; }

    /// <summary>
    /// The hub asset the template was made from, if any.
    /// </summary>
    public string AssetId { get; set; }
}

/// <summary>
/// A sample template read from the Samples folder.
/// </summary>
public class ObdenixTemplateFile : ObdenixTemplate
{
}

/// <summary>
/// A recently opened file shown as a start-page card; <see cref="Path"/> is the file's full path.
/// </summary>
public class ObdenixTemplateRecentFile : ObdenixTemplate
{
    public RecentFile file { get; set; }

    public string Path { get; set; }

    public DateTime LastAccessed => file?.LastAccessed ?? DateTime.MinValue;
}

/// <summary>
/// The preview image stored beside a workspace template.
/// </summary>
public class TemplateImage
{
    /// <summary>
    /// The image as base64 text.
    /// </summary>
    public string Image { get; set; }
}
