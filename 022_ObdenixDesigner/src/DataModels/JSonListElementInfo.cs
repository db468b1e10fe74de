/*
 * Describes a list data source whose rows come from JSON. It adds a JPath selector, a row-skip
 * count and a column-naming switch to its resource-based reloadable base, and carries all three
 * through cloning and XML output after the base's own content.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Core;
using Obdenix.Designer.Utility;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels;

[DisplayIcon("pb_datasource_json")]
internal class JSonListElementInfo : ResourceBasedReloadableListElementInfo, ISpecifyJson
{
    private string _jpath = string.Empty;
    private bool _useFullPathForColumnNaming;
    private int _skipRows;

    public string JPath
    {
        get => _jpath;
        // A null JPath is stored as an empty string, so the getter and the XML writer never
        // receive null.
        set => SetProperty(value ?? string.Empty, ref _jpath, nameof(JPath));
    }

    public bool UseFullPathForColumnNaming
    {
        get => _useFullPathForColumnNaming;
        set => SetProperty(value, ref _useFullPathForColumnNaming, nameof(UseFullPathForColumnNaming));
    }

    public int SkipRows
    {
        get => _skipRows;
        set => SetProperty(value, ref _skipRows, nameof(SkipRows));
    }

    public JSonListElementInfo() : this(null)
    {
    }

    public JSonListElementInfo(string name) : base(name)
    {
        // Basic is not in this list, unlike the calendar source.
        Licenses = [License.Professional, License.Enterprise, License.Community];
    }

    protected override object CloneOverride()
    {
        return new JSonListElementInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<JSonListElementInfo>(c =>
        {
            c.JPath = JPath;
            c.UseFullPathForColumnNaming = UseFullPathForColumnNaming;
            c.SkipRows = SkipRows;
        }));
    }

    protected override void WriteXmlElements(XmlTextWriter writer)
    {
        base.WriteXmlElements(writer);

        // These are written after the base's elements. The boolean comes out as True or False, and
        // SkipRows is not range-checked, so a negative value is written as it is.
        writer.WriteElementString("JPath", JPath);
        writer.WriteElementString("UseFullPathForColumnNaming", UseFullPathForColumnNaming.ToString());
        writer.WriteElementString("SkipRows", SkipRows.ToString());
    }
}
