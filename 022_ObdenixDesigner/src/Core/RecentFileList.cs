using System.IO;
using System.Collections.ObjectModel;
using System.Xml;

namespace Obdenix.Designer.Core;

internal class RecentFileList : ObservableCollection<RecentFile>
{
    #region Properties

    /// <summary>
    /// Intended cap on entries written or read.
    /// </summary>
    public const int Length = 13;
    #endregion

    #region Methods

    public string ToXml()
    {
        StringWriter stringWriter = new StringWriter();

        XmlTextWriter writer = new XmlTextWriter(stringWriter)
        {
            Formatting = Formatting.Indented
        };
        ToXml(writer);

        var result = stringWriter.ToString();
        return result;
    }

    public void ToXml(XmlTextWriter writer)
    {
        writer.WriteStartElement(@"RecentFileList");

        int left = Length;

        foreach (RecentFile recentFile in this)
        {
            // The post-decrement test lets Length + 1 items through: with 13, entries 0 to 13 are
            // processed, 14 in all.
            if (left-- < 0)
            {
                break;
            }

            recentFile.ToXml(writer);
        }
        writer.WriteEndElement();
    }

    public static RecentFileList CreateFromXml(string xml)
    {
        var doc = new XmlDocument();
        // Malformed XML throws here; callers handle it.
        doc.LoadXml(xml);
        var root = doc.DocumentElement;

        var result = new RecentFileList();
        int left = Length;
        foreach (XmlNode node in root.SelectNodes("RecentFile"))
        {
            // Same count as writing, so up to 14 nodes are read; nodes with an empty Path are
            // counted but not kept.
            if (left-- < 0)
            {
                break;
            }

            var recentFile = RecentFile.CreateFromXml(node);
            if (String.IsNullOrEmpty(recentFile.Path) == false)
            {
                result.Add(recentFile);

            }
        }

        return result;
    }
    #endregion
}
