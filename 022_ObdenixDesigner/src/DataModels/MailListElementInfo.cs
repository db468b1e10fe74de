/*
 * Describes a mail list source: a folder (INBOX by default), flags for downloading whole messages
 * and for HTML content, an optional script and four default columns. The constructor sets these
 * defaults, deserialization drops the default columns first, and validation requires a folder. In
 * XML, the flags and script become start-element attributes and the folder becomes the first child
 * element.
 */
using Obdenix.Designer.Core;
using System.Runtime.Serialization;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels;

[DisplayIcon("pb_datasource_mail")]
internal class MailListElementInfo : ReloadableListElementInfo
{
    private string _folder;
    private string _script;
    private bool _downloadEntireMessage;
    private bool _htmlContent;

    public string Folder
    {
        get => _folder;
        set => SetProperty(value, ref _folder, nameof(Folder));
    }

    public string Script
    {
        get => _script;
        set => SetProperty(value, ref _script, nameof(Script));
    }

    public bool HtmlContent
    {
        get => _htmlContent;
        set => SetProperty(value, ref _htmlContent, nameof(HtmlContent));
    }

    public bool DownloadEntireMessage
    {
        get => _downloadEntireMessage;
        set => SetProperty(value, ref _downloadEntireMessage, nameof(DownloadEntireMessage));
    }

    [JsonIgnore]
    public new MailConnectionInfo Connection
    {
        // Returns null when the base connection is not a MailConnectionInfo. The setter accepts
        // only that type, but the base property can still be given another type.
        get => base.Connection as MailConnectionInfo;
        set => base.Connection = value;
    }

    public MailListElementInfo() : this(null)
    {
    }

    public MailListElementInfo(string name) : base(name)
    {
        Licenses = [License.Professional, License.Enterprise, License.Community];
        Folder = "INBOX";
        DownloadEntireMessage = false;
        HtmlContent = true;

        // Starts with a fresh collection of four String columns whose names match their element
        // names, so ToXml writes each one as a bare element name.
        Columns = new ListElementColumnInfoCollection();
        Columns.Add(new ListElementColumnInfo { Name = "Timestamp", ElementName = "Timestamp" });
        Columns.Add(new ListElementColumnInfo { Name = "From", ElementName = "From" });
        Columns.Add(new ListElementColumnInfo { Name = "Subject", ElementName = "Subject" });
        Columns.Add(new ListElementColumnInfo { Name = "Body", ElementName = "Body" });

        // Runs after all the defaults above are assigned.
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new MailListElementInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<MailListElementInfo>(c =>
        {
            c.Folder = Folder;
            c.Script = Script;
            c.DownloadEntireMessage = DownloadEntireMessage;
            c.HtmlContent = HtmlContent;
        }));
    }

    [OnDeserializing]
    internal void OnDeserializingMethod(StreamingContext context)
    {
        // Json.NET calls this before populating the object. Nulling Columns makes it build a new
        // collection from the stored data instead of appending to the four defaults.
        Columns = null;
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        if (Folder.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("MailListElementInfo_FolderMustBeDefinedForMailList_"));
        }
    }

    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
    {
        base.WriteXmlAttributesForStartElement(writer);

        writer.WriteAttributeString("DownloadEntireMessage", DownloadEntireMessage.ToString());
        writer.WriteAttributeString("HtmlContent", HtmlContent.ToString());
        // The script is optional: a blank or null value writes no attribute, while the two flags
        // are always written as True or False.
        if (!Script.IsNullOrWhiteSpace())
        {
            writer.WriteAttributeString("Script", Script);
        }
    }

    protected override void WriteXmlElements(XmlTextWriter writer)
    {
        // Folder is written before the base's elements, so it is the first child.
        writer.WriteElementString("Folder", Folder);
        base.WriteXmlElements(writer);
    }
}
