using System;
using System.Globalization;
using System.Xml;

namespace Obdenix.Designer.Core;

/// <summary>
/// What a recent file is: a local file (0), a template from the user's hub or a hub demo template.
/// </summary>
public static class RecentFileTypes
{
    public const int File = 0;

    public const int HubTemplate = 1;

    public const int HubDemoTemplate = 2;
}

/// <summary>
/// One entry of the recent-file list: a file name in a folder (hub files keep a folder with forward slashes).
/// Two entries are equal when folder and name are.
/// </summary>
public class RecentFile
{
    public string Name { get; set; }

    public string Path { get; set; }

    public DateTime LastAccessed { get; set; }

    public int Type { get; set; } = RecentFileTypes.File;

    public string HubId { get; set; }

    public string HubCategory { get; set; }

    public string File { get; set; }

    public string Image { get; set; }

    public bool IsDremio { get; set; }

    public string Manuals { get; set; }

    public void ToXml(XmlWriter writer)
    {
        writer.WriteStartElement("RecentFile");
        writer.WriteAttributeString(nameof(Name), Name ?? string.Empty);
        writer.WriteAttributeString(nameof(Path), Path ?? string.Empty);
        writer.WriteAttributeString(nameof(LastAccessed), LastAccessed.ToString("o", CultureInfo.InvariantCulture));
        writer.WriteAttributeString(nameof(Type), Type.ToString(CultureInfo.InvariantCulture));
        WriteIfSet(writer, nameof(HubId), HubId);
        WriteIfSet(writer, nameof(HubCategory), HubCategory);
        WriteIfSet(writer, nameof(File), File);
        WriteIfSet(writer, nameof(Image), Image);
        WriteIfSet(writer, nameof(Manuals), Manuals);
        if (IsDremio)
        {
            writer.WriteAttributeString(nameof(IsDremio), "true");
        }

        writer.WriteEndElement();
    }

    public static RecentFile CreateFromXml(XmlNode node)
    {
        string Read(string name) => node.Attributes?[name]?.Value;

        var result = new RecentFile
        {
            Name = Read(nameof(Name)),
            Path = Read(nameof(Path)),
            HubId = Read(nameof(HubId)),
            HubCategory = Read(nameof(HubCategory)),
            File = Read(nameof(File)),
            Image = Read(nameof(Image)),
            Manuals = Read(nameof(Manuals)),
            IsDremio = string.Equals(Read(nameof(IsDremio)), "true", StringComparison.OrdinalIgnoreCase)
        };
        if (DateTime.TryParse(Read(nameof(LastAccessed)), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var lastAccessed))
        {
            result.LastAccessed = lastAccessed;
        }

        if (int.TryParse(Read(nameof(Type)), NumberStyles.Integer, CultureInfo.InvariantCulture, out var type))
        {
            result.Type = type;
        }

        return result;
    }

    public override bool Equals(object obj)
    {
        return obj is RecentFile other && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase)
            && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Path?.ToLowerInvariant(), Name?.ToLowerInvariant());
    }

    private static void WriteIfSet(XmlWriter writer, string name, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            writer.WriteAttributeString(name, value);
        }
    }
}
