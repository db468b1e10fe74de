/*
 * Describes a calendar list source built on the Microsoft Graph base. It keeps the calendar group
 * and calendar choices, an optional time frame, a date output format, a time zone (UTC by default)
 * and an HTML body switch, and it starts with five default columns. Cloning copies every setting,
 * deserialization drops the default columns first, and the control menu puts a scheduler ahead of
 * the base entries. XML output appends the settings after the base's elements.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Utility;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using System.Runtime.Serialization;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels;

[DisplayIcon("pb_datasource_ms_calendar")]
internal class MicrosoftCalendarList2ElementInfo : MicrosoftGraphListElementInfo
{
    private bool _specificCalendar;
    private MicrosoftCalendarGroupInfoCollection _microsoftCalendarGroupInfoCollection;
    private string _selectedGroupID;
    private MicrosoftCalendarInfoCollection _microsoftCalendarInfoCollection;
    private string _selectedCalendarID;
    private string _from;
    private string _to;
    private string _dateOutputFormat;
    /// <summary>
    /// Because this is a field initializer, UTC is in place before the constructor runs, and a new
    /// instance writes UTC unless it is changed.
    /// </summary>
    private string _timezone = "UTC";
    private bool _bodyAsHtml;
    private bool _selectTimeframe;

    public bool SpecificCalendar
    {
        get => _specificCalendar;
        set => SetProperty(value, ref _specificCalendar, nameof(SpecificCalendar));
    }

    public MicrosoftCalendarGroupInfoCollection MicrosoftCalendarGroupInfoCollection
    {
        get => _microsoftCalendarGroupInfoCollection;
        set => SetProperty(value, ref _microsoftCalendarGroupInfoCollection, nameof(MicrosoftCalendarGroupInfoCollection));
    }

    public string SelectedGroupID
    {
        get => _selectedGroupID;
        set => SetProperty(value, ref _selectedGroupID, nameof(SelectedGroupID));
    }

    public MicrosoftCalendarInfoCollection MicrosoftCalendarInfoCollection
    {
        get => _microsoftCalendarInfoCollection;
        set => SetProperty(value, ref _microsoftCalendarInfoCollection, nameof(MicrosoftCalendarInfoCollection));
    }

    public string SelectedCalendarID
    {
        get => _selectedCalendarID;
        set => SetProperty(value, ref _selectedCalendarID, nameof(SelectedCalendarID));
    }

    public string From
    {
        get => _from;
        set => SetProperty(value, ref _from, nameof(From));
    }

    public string To
    {
        get => _to;
        set => SetProperty(value, ref _to, nameof(To));
    }

    public string DateOutputFormat
    {
        get => _dateOutputFormat;
        set => SetProperty(value, ref _dateOutputFormat, nameof(DateOutputFormat));
    }

    public string Timezone
    {
        get => _timezone;
        set => SetProperty(value, ref _timezone, nameof(Timezone));
    }

    public bool BodyAsHtml
    {
        get => _bodyAsHtml;
        set => SetProperty(value, ref _bodyAsHtml, nameof(BodyAsHtml));
    }

    public bool SelectTimeframe
    {
        get => _selectTimeframe;
        set => SetProperty(value, ref _selectTimeframe, nameof(SelectTimeframe));
    }

    [JsonIgnore]
    public new MicrosoftGraphConnectionInfo Connection
    {
        // No cast is needed because the base property already has this type; the redeclaration
        // marks it JsonIgnore here.
        get => base.Connection;
        set => base.Connection = value;
    }

    public MicrosoftCalendarList2ElementInfo() : this(null)
    {
    }

    public MicrosoftCalendarList2ElementInfo(string name) : base(name)
    {
        // Basic is included here, unlike in the JSON and mail sources.
        Licenses = [License.Basic, License.Professional, License.Enterprise, License.Community];
        // Five String columns named after their elements; SetUnchanged follows once they are in
        // place.
        Columns = new ListElementColumnInfoCollection();
        Columns.Add(new ListElementColumnInfo { Name = "Subject", ElementName = "Subject" });
        Columns.Add(new ListElementColumnInfo { Name = "Start", ElementName = "Start" });
        Columns.Add(new ListElementColumnInfo { Name = "End", ElementName = "End" });
        Columns.Add(new ListElementColumnInfo { Name = "Body", ElementName = "Body" });
        Columns.Add(new ListElementColumnInfo { Name = "Location", ElementName = "Location" });

        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new MicrosoftCalendarList2ElementInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<MicrosoftCalendarList2ElementInfo>(c =>
        {
            c.SpecificCalendar = SpecificCalendar;
            // The two collections are assigned as they are rather than passed through Clone, which
            // is how ListElementInfo handles its Columns and Items.
            c.MicrosoftCalendarGroupInfoCollection = this.MicrosoftCalendarGroupInfoCollection;
            c.SelectedGroupID = SelectedGroupID;
            c.MicrosoftCalendarInfoCollection = this.MicrosoftCalendarInfoCollection;
            c.SelectedCalendarID = SelectedCalendarID;
            c.From = From;
            c.To = To;
            c.DateOutputFormat = DateOutputFormat;
            c.BodyAsHtml = BodyAsHtml;
            c.SelectTimeframe = SelectTimeframe;
            c.Timezone = Timezone;
        }));
    }

    [OnDeserializing]
    internal void OnDeserializingMethod(StreamingContext context)
    {
        // As in the mail source, a null Columns makes Json.NET build the column list from the
        // stored data instead of adding to the defaults.
        Columns = null;
    }

    /// <summary>
    /// Adds no checks of its own, so only the base rules apply.
    /// </summary>
    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);
    }

    public override List<ControlMenuItem> GetControlMenuItems()
    {
        var menuItems = base.GetControlMenuItems();
        // Index 0 puts the scheduler ahead of every entry the base returns.
        menuItems.Insert(0, new ControlMenuItem
        {
            Name = ResourcesHelper.GetValue("SchedulerInfo_Scheduler"),
            IconName = "pb_control_calendar",
            TypeName = "SchedulerItem"
        });
        return menuItems;
    }

    protected override void WriteXmlElements(XmlTextWriter writer)
    {
        base.WriteXmlElements(writer);
        writer.WriteElementString("SpecificCalendar", SpecificCalendar.ToString());
        // Only the selected IDs are written; the group and calendar collections are not part of
        // the XML. Null strings produce empty elements.
        writer.WriteElementString("SelectedGroupID", SelectedGroupID);
        writer.WriteElementString("SelectedCalendarID", SelectedCalendarID);
        writer.WriteElementString("From", From);
        writer.WriteElementString("To", To);
        writer.WriteElementString("DateOutputFormat", DateOutputFormat);
        // Booleans come out as True or False. From and To are written as stored, whether or not
        // SelectTimeframe is set.
        writer.WriteElementString("BodyAsHtml", BodyAsHtml.ToString());
        writer.WriteElementString("SelectTimeframe", SelectTimeframe.ToString());
        writer.WriteElementString("Timezone", Timezone);
    }
}
