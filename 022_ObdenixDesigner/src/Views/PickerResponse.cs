namespace Obdenix.Designer.Views;

/// <summary>
/// The message the Google Drive picker page posts to the Designer's web view once the user has
/// picked a file (System.Text.Json reads it by these lower-case names).
/// </summary>
public class PickerResponse
{
    /// <summary>"success" when a file was picked.</summary>
    public string status { get; set; }

    public string fileId { get; set; }

    public string name { get; set; }

    public string mimeType { get; set; }
}
