/*
 * Holds the design-time settings of a scheduler control: its data-source binding, the three column
 * names it reads, fonts, colors, view type and visible hour range. It turns them into a XAML
 * element. Every property writes through SetProperty, so editors bound to the model see each
 * change, and ViewType also refreshes three read-only flags derived from it. The base class drives
 * the rest: it calls Validate to report blank column names, GetPropertiesForGrid to list what the
 * property grid shows, and CloneOverride followed by CloneProperties to copy the model. It calls
 * the rename hooks to keep style and data-element names current. ToXaml writes the shared base
 * attributes first, then this control's own, and hands script bindings back to the base before
 * closing the element.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Syncfusion.Data.Extensions;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// These attributes link the model to its design-surface visual, scripting mock, properties
    /// dialog, toolbox icon and editor types. The two events declared here reappear as the
    /// AppointmentTappedEvent and EmptySpaceTappedEvent entries in GetPropertiesForGrid.
    /// </summary>
    [Obdenix.Localization.LocalizedDisplayName("SchedulerInfo_Scheduler")]
    [AssociatedVisual(typeof(SchedulerItem))]
    [AssociatedMock(typeof(Scripting.Mocks.SchedulerMock))]
    [AssociatedDialog(typeof(Views.ControlPropertiesDialog))]
    [AssociatedEvent("AppointmentTapped", typeof(Scripting.Mocks.AppointmentTappedRoutedEventArgsMock))]
    [AssociatedEvent("EmptySpaceTapped", typeof(Scripting.Mocks.EmptySpaceTappedRoutedEventArgsMock))]
    [DisplayIcon("pb_control_calendar")]
    [PbControlEditor(typeof(SchedulerInfoEditor), typeof(MultipleSchedulerInfoEditor))]
    class SchedulerInfo : ControlInfo, IFontBasedControl
    {
        /// <summary>
        /// Backing fields for the public properties. Each is assigned through SetProperty so that
        /// change notification fires.
        /// </summary>
        private string _source;
        private string _startTimeColumn;
        private string _endTimeColumn;
        private string _subjectColumn;
        private string _dateFormat;
        private SchedulerViewType _viewType;
        private string _font;
        private string _dayFont;
        private string _dayHeaderFont;
        private string _headerFont;
        private string _timeFont;
        private string _appointmentFont;
        /// <summary>
        /// The nullable color fields treat null or whitespace as unset. ToXaml then omits the
        /// attribute for that color.
        /// </summary>
        private string? _appointmentBackground;
        private string? _lineColor;
        private string? _cellBackground;
        private string? _headerBackground;
        private string? _timeColumnBackground;
        private SchedulerFirstDayOfWeek _firstDayOfWeek;
        private SchedulerHeaderDateFormat _headerDateFormat;
        private bool _limitDisplayedTime;
        /// <summary>
        /// The two hour fields only ever hold clamped values, because their setters clamp before
        /// storing.
        /// </summary>
        private int _startHour;
        private int _endHour;
        private string? _todayHighlightColor;
        private bool _allowOverlapping;

        /// <summary>
        /// The constructor does not set this field, so it stays null until RefreshAvailableColumns
        /// or the AvailableColumns setter assigns it.
        /// </summary>
        private ObservableCollection<string> _availableColumns;

        /// <summary>
        /// Defaults are assigned through the properties, not the fields, so setter rules such as
        /// null coalescing and hour clamping apply from the start. The color defaults are read from
        /// the package theme's scheduler section at the moment of construction.
        /// </summary>
        public SchedulerInfo()
        {
            Width = 600;
            Height = 400;

            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();

            // Each of the three column names defaults to a non-blank value, so a freshly created
            // control passes the column checks in Validate.
            Source = string.Empty;
            StartTimeColumn = "StartTime";
            EndTimeColumn = "EndTime";
            SubjectColumn = "Subject";
            // This is a custom date-time format string: hours, minutes and seconds, then
            // day.month.year separated by dots.
            DateFormat = "HH:mm:ss dd.MM.yyyy";
            ViewType = SchedulerViewType.Month;
            Font = DefaultFonts.Default;
            DayFont = DefaultFonts.Small;
            DayHeaderFont = DefaultFonts.Small;
            HeaderFont = DefaultFonts.Small;
            TimeFont = DefaultFonts.Small;
            AppointmentFont = DefaultFonts.Small;
            AppointmentBackground = UI.DesignerTemplates.PackageThemeService.Scheduler.AppointmentBackground;
            LineColor = UI.DesignerTemplates.PackageThemeService.Scheduler.LineColor;
            CellBackground = UI.DesignerTemplates.PackageThemeService.Scheduler.CellBackground;
            HeaderBackground = UI.DesignerTemplates.PackageThemeService.Scheduler.HeaderBackground;
            TimeColumnBackground = UI.DesignerTemplates.PackageThemeService.Scheduler.TimeColumnBackground;
            FirstDayOfWeek = SchedulerFirstDayOfWeek.Monday;
            HeaderDateFormat = SchedulerHeaderDateFormat.DayMonthDot;
            LimitDisplayedTime = false;
            // Both defaults sit inside their clamp ranges of 0–23 and 1–24. ToXaml writes them
            // even while LimitDisplayedTime is false.
            StartHour = 8;
            EndHour = 17;
            TodayHighlightColor = UI.DesignerTemplates.PackageThemeService.Scheduler.TodayHighlightColor;
            AllowOverlapping = true;
        }

        /// <summary>
        /// Rebuilds the column-name list from whatever Source is bound to. If the binding's source
        /// is a ListElementInfo, the list becomes its column names; any other binding source gives
        /// an empty list. If GetBinding returns null, the existing list is left as it was. The
        /// Source setter does not call this method, so callers must run it after changing Source.
        /// </summary>
        public void RefreshAvailableColumns()
        {
            var binding = BindingHelper.GetBinding(Source);
            if (binding != null)
            {
                var element = binding.Source as ListElementInfo;
                if (element == null)
                {
                    AvailableColumns = new ObservableCollection<string>();
                    SetProperty(AvailableColumns, ref _availableColumns);
                }
                else
                {
                    // The names keep the order of element.Columns, and duplicate names are kept as
                    // they are.
                    AvailableColumns = element.Columns.Select(column => column.Name).ToObservableCollection();
                    SetProperty(AvailableColumns, ref _availableColumns);
                }
            }
        }

        /// <summary>
        /// The list is excluded from JSON because it is derived from Source at design time rather
        /// than stored.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<string> AvailableColumns
        {
            get => _availableColumns;
            set => SetProperty(value, ref _availableColumns);
        }

        /// <summary>
        /// Source is the data-source binding expression. ToXaml writes it either as a binding
        /// attribute or, when it names a script, through the script binder.
        /// </summary>
        [Display(Name = "_General_DataSource", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(ItemsSourcePropertyEditor), typeof(ItemsSourcePropertyEditor))]
        [DefaultDialog]
        [ControlPropertiesDialog(typeof(ControlListValuePropertyEditor))]
        public string Source
        {
            get => _source;
            // Null becomes an empty string, so Source is never null after construction, and the
            // BindingHelper calls below can read it without a null check.
            set => SetProperty(value ?? string.Empty, ref _source);
        }

        [Display(Name = "SchedulerInfo_StartTimeColumn", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        public string StartTimeColumn
        {
            get => _startTimeColumn;
            // The column setters also turn null into an empty string, so Validate's blank check
            // finds empty text rather than null.
            set => SetProperty(value ?? string.Empty, ref _startTimeColumn);
        }

        [Display(Name = "SchedulerInfo_EndTimeColumn", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        public string EndTimeColumn
        {
            get => _endTimeColumn;
            set => SetProperty(value ?? string.Empty, ref _endTimeColumn);
        }

        [Display(Name = "SchedulerInfo_SubjectColumn", GroupName = "_General_General", Order = 6, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        public string SubjectColumn
        {
            get => _subjectColumn;
            set => SetProperty(value ?? string.Empty, ref _subjectColumn);
        }

        [Display(Name = "_General_DataFormat", Description = "_General_YouCanEnterDifferentDateFormats_SuchAsMM_dd_yyyy_Dd_MM_yyyy_", GroupName = "_General_General", Order = 7, ResourceType =  typeof(Resources))]
        [Category("Gen")]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "String")]
        [CopyableStyle]
        public string DateFormat
        {
            get => _dateFormat;
            // Unlike the column names, this setter stores null as given.
            set => SetProperty(value, ref _dateFormat);
        }

        [Display(Name = "SchedulerInfo_ViewType", GroupName = "_General_General", Order = 8, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [CopyableStyle]
        public SchedulerViewType ViewType
        {
            get => _viewType;
            set
            {
                // The three derived flags are raised only when SetProperty reports that the value
                // changed. Without these calls, anything bound to IsWeekView, IsMonthView or
                // IsTimeLimitVisible would keep showing the old view's state.
                if (SetProperty(value, ref _viewType))
                {
                    RaisePropertyChanged(nameof(IsWeekView));
                    RaisePropertyChanged(nameof(IsMonthView));
                    RaisePropertyChanged(nameof(IsTimeLimitVisible));
                }
            }
        }

        [JsonIgnore]
        public bool IsWeekView => ViewType == SchedulerViewType.Week;

        [JsonIgnore]
        public bool IsMonthView => ViewType == SchedulerViewType.Month;

        /// <summary>
        /// True for every view type except Month. For example, Week gives true and Month gives
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool IsTimeLimitVisible => ViewType != SchedulerViewType.Month;

        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string Font
        {
            get => _font;
            // Font and the five sub-fonts hold text that UpdateStyleReferences can rename as a
            // style. ToXaml skips any of them that is null or empty.
            set => SetProperty(value, ref _font);
        }

        [Display(Name = "SchedulerInfo_DayFont", GroupName = "_General_Appearance", Order = 1, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string DayFont
        {
            get => _dayFont;
            set => SetProperty(value, ref _dayFont);
        }

        [Display(Name = "SchedulerInfo_DayHeaderFont", GroupName = "_General_Appearance", Order = 2, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string DayHeaderFont
        {
            get => _dayHeaderFont;
            set => SetProperty(value, ref _dayHeaderFont);
        }

        [Display(Name = "SchedulerInfo_HeaderFont", GroupName = "_General_Appearance", Order = 2, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string HeaderFont
        {
            get => _headerFont;
            set => SetProperty(value, ref _headerFont);
        }

        [Display(Name = "SchedulerInfo_TimeFont", GroupName = "_General_Appearance", Order = 3, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string TimeFont
        {
            get => _timeFont;
            set => SetProperty(value, ref _timeFont);
        }

        [Display(Name = "SchedulerInfo_AppointmentFont", GroupName = "_General_Appearance", Order = 4, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string AppointmentFont
        {
            get => _appointmentFont;
            set => SetProperty(value, ref _appointmentFont);
        }

        [Display(Name = "SchedulerInfo_AppointmentBackground", GroupName = "_General_Appearance", Order = 11, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string? AppointmentBackground
        {
            get => _appointmentBackground;
            // A null or whitespace value leaves this color out of the XAML. The same rule applies
            // to the other nullable colors.
            set => SetProperty(value, ref _appointmentBackground);
        }

        [Display(Name = "SchedulerInfo_LineColor", GroupName = "_General_Appearance", Order = 12, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string? LineColor
        {
            get => _lineColor;
            set => SetProperty(value, ref _lineColor);
        }

        [Display(Name = "SchedulerInfo_CellBackground", GroupName = "_General_Appearance", Order = 13, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string? CellBackground
        {
            get => _cellBackground;
            set => SetProperty(value, ref _cellBackground);
        }

        [Display(Name = "SchedulerInfo_HeaderBackground", GroupName = "_General_Appearance", Order = 14, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string? HeaderBackground
        {
            get => _headerBackground;
            set => SetProperty(value, ref _headerBackground);
        }

        [Display(Name = "SchedulerInfo_TimeColumnBackground", GroupName = "_General_Appearance", Order = 15, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string? TimeColumnBackground
        {
            get => _timeColumnBackground;
            set => SetProperty(value, ref _timeColumnBackground);
        }

        [Display(Name = "SchedulerInfo_FirstDayOfWeek", GroupName = "_General_Appearance", Order = 16, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyle]
        public SchedulerFirstDayOfWeek FirstDayOfWeek
        {
            get => _firstDayOfWeek;
            set => SetProperty(value, ref _firstDayOfWeek);
        }

        [Display(Name = "SchedulerInfo_HeaderDateFormat", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyle]
        public SchedulerHeaderDateFormat HeaderDateFormat
        {
            get => _headerDateFormat;
            set => SetProperty(value, ref _headerDateFormat);
        }

        [Display(Name = "SchedulerInfo_LimitDisplayedTime", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyle]
        public bool LimitDisplayedTime
        {
            get => _limitDisplayedTime;
            set => SetProperty(value, ref _limitDisplayedTime);
        }

        [Display(Name = "SchedulerInfo_StartHour", GroupName = "_General_Appearance", Order = 19, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyle]
        public int StartHour
        {
            get => _startHour;
            // Clamps the value to 0–23. For example, 30 becomes Min(23, 30) = 23, and -5 becomes
            // Max(0, -5) = 0. The two hours are clamped independently, so StartHour 20 with
            // EndHour 9 is stored as given.
            set => SetProperty(System.Math.Max(0, System.Math.Min(23, value)), ref _startHour);
        }

        [Display(Name = "SchedulerInfo_EndHour", GroupName = "_General_Appearance", Order = 20, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyle]
        public int EndHour
        {
            get => _endHour;
            // Clamps the value to 1–24. For example, 0 becomes 1 and 25 becomes 24.
            set => SetProperty(System.Math.Max(1, System.Math.Min(24, value)), ref _endHour);
        }

        [Display(Name = "SchedulerInfo_TodayHighlightColor", GroupName = "_General_Appearance", Order = 21, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string? TodayHighlightColor
        {
            get => _todayHighlightColor;
            set => SetProperty(value, ref _todayHighlightColor);
        }

        public bool AllowOverlapping
        {
            get => true;
            set => SetProperty(value, ref _allowOverlapping);
        }

        /// <summary>
        /// Returns a fresh instance with constructor defaults. CloneProperties then overwrites
        /// those defaults with this instance's values.
        /// </summary>
        protected override object CloneOverride() => new SchedulerInfo();

        protected override object CloneProperties(object clone)
        {
            // The lambda copies this instance's settings onto the clone c, and the result goes to
            // the base class for the shared properties. The setters run again on the clone, but
            // the values already meet the clamping and null rules. AvailableColumns is not copied,
            // so the clone has no column list until RefreshAvailableColumns runs on it.
            return base.CloneProperties(clone.As<SchedulerInfo>(c =>
            {
                c.Source = Source;
                c.StartTimeColumn = StartTimeColumn;
                c.EndTimeColumn = EndTimeColumn;
                c.SubjectColumn = SubjectColumn;
                c.DateFormat = DateFormat;
                c.ViewType = ViewType;
                c.Font = Font;
                c.DayFont = DayFont;
                c.DayHeaderFont = DayHeaderFont;
                c.HeaderFont = HeaderFont;
                c.TimeFont = TimeFont;
                c.AppointmentFont = AppointmentFont;
                c.AppointmentBackground = AppointmentBackground;
                c.LineColor = LineColor;
                c.CellBackground = CellBackground;
                c.HeaderBackground = HeaderBackground;
                c.TimeColumnBackground = TimeColumnBackground;
                c.FirstDayOfWeek = FirstDayOfWeek;
                c.HeaderDateFormat = HeaderDateFormat;
                c.LimitDisplayedTime = LimitDisplayedTime;
                c.StartHour = StartHour;
                c.EndHour = EndHour;
                c.TodayHighlightColor = TodayHighlightColor;
            }));
        }

        /// <summary>
        /// Runs the base checks first, then adds one error for each blank column name. A value of
        /// null, empty or whitespace counts as blank, so "  " also produces an error. The names are
        /// not checked against AvailableColumns.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (StartTimeColumn.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("SchedulerInfo_StartTimeColumnIsMissing_"));
            }

            if (EndTimeColumn.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("SchedulerInfo_EndTimeColumnIsMissing_"));
            }

            if (SubjectColumn.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("SchedulerInfo_SubjectColumnIsMissing_"));
            }
        }

        /// <summary>
        /// These entries are appended after the base class's property names. The last two are event
        /// entries whose names are the AssociatedEvent names with "Event" added.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var list = base.GetPropertiesForGrid(isDragging);
            list.Add(nameof(Source));
            list.Add(nameof(StartTimeColumn));
            list.Add(nameof(EndTimeColumn));
            list.Add(nameof(SubjectColumn));
            list.Add(nameof(DateFormat));
            list.Add(nameof(ViewType));
            list.Add(nameof(Font));
            list.Add(nameof(DayFont));
            list.Add(nameof(DayHeaderFont));
            list.Add(nameof(HeaderFont));
            list.Add(nameof(TimeFont));
            list.Add(nameof(AppointmentFont));
            list.Add(nameof(AppointmentBackground));
            list.Add(nameof(LineColor));
            list.Add(nameof(CellBackground));
            list.Add(nameof(HeaderBackground));
            list.Add(nameof(TimeColumnBackground));
            list.Add(nameof(FirstDayOfWeek));
            list.Add(nameof(HeaderDateFormat));
            list.Add(nameof(LimitDisplayedTime));
            list.Add(nameof(StartHour));
            list.Add(nameof(EndHour));
            list.Add(nameof(TodayHighlightColor));
            list.Add("AppointmentTappedEvent");
            list.Add("EmptySpaceTappedEvent");
            return list;
        }

        /// <summary>
        /// The base call handles the renames it covers; the lines below rewrite the five sub-font
        /// properties of this class.
        /// </summary>
        public override void UpdateStyleReferences(string oldName, string newName)
        {
            base.UpdateStyleReferences(oldName, newName);
            DayFont = BindingHelper.UpdateStyleName(DayFont, oldName, newName);
            DayHeaderFont = BindingHelper.UpdateStyleName(DayHeaderFont, oldName, newName);
            HeaderFont = BindingHelper.UpdateStyleName(HeaderFont, oldName, newName);
            TimeFont = BindingHelper.UpdateStyleName(TimeFont, oldName, newName);
            AppointmentFont = BindingHelper.UpdateStyleName(AppointmentFont, oldName, newName);
        }

        public override bool IsDataElementUsed(DataElementInfo? element)
        {
            // When element is null, its name is passed on as null.
            return BindingHelper.ContainsElementName(Source, element?.Name, this);
        }

        public override IList<string> GetDataElementReferences()
        {
            // Source is this control's only data-element reference, so the collection holds that
            // one value.
            return BindingHelper.GetDataElementReferences([Source], this);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // The property name is passed rather than its value, together with this, so the helper
            // can find Source on this control and rewrite it.
            BindingHelper.UpdateElementName([nameof(Source)], oldName, newName, this);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            // The opening element here must be closed by the WriteEndElement call at the end of
            // this method.
            var controlName = "controls:ObdenixSfScheduler";

            writer.WriteStartElement(controlName);
            // The base attributes are written directly after the start tag. XML attributes must
            // come before any child content, and the base ToXaml overload at the end may write
            // content.
            ToXamlWithoutShadowControl(writer);

            var scriptBinder = new Scripting.ScriptBinder();

            // When Source names a script, the binding is registered on scriptBinder and no Source
            // attribute is written. Otherwise Source is written as a XAML binding string.
            if (scriptBinder.IsScriptDefined(Source))
            {
                scriptBinder.BindToProperty(nameof(Source), Source);
            }
            else
            {
                writer.WriteAttributeString(nameof(Source), ToXamlBindingString(Source));
            }

            // These attributes are always written, even when a column name is empty.
            writer.WriteAttributeString(nameof(StartTimeColumn), StartTimeColumn);
            writer.WriteAttributeString(nameof(EndTimeColumn), EndTimeColumn);
            writer.WriteAttributeString(nameof(SubjectColumn), SubjectColumn);
            writer.WriteAttributeString(nameof(DateFormat), DateFormat);
            writer.WriteAttributeString(nameof(ViewType), ViewType.ToString());

            // The fonts use an empty-only check while the colors use IsNotNullOrWhiteSpace. So a
            // whitespace-only font string is written, but a whitespace-only color is skipped.
            if (!string.IsNullOrEmpty(Font))
            {
                writer.WriteAttributeString(nameof(Font), Font);
            }

            if (!string.IsNullOrEmpty(DayFont))
            {
                writer.WriteAttributeString(nameof(DayFont), DayFont);
            }

            if (!string.IsNullOrEmpty(DayHeaderFont))
            {
                writer.WriteAttributeString(nameof(DayHeaderFont), DayHeaderFont);
            }

            if (!string.IsNullOrEmpty(HeaderFont))
            {
                writer.WriteAttributeString(nameof(HeaderFont), HeaderFont);
            }

            if (!string.IsNullOrEmpty(TimeFont))
            {
                writer.WriteAttributeString(nameof(TimeFont), TimeFont);
            }

            if (!string.IsNullOrEmpty(AppointmentFont))
            {
                writer.WriteAttributeString(nameof(AppointmentFont), AppointmentFont);
            }

            if (AppointmentBackground.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString(nameof(AppointmentBackground), AppointmentBackground);
            }

            if (LineColor.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString(nameof(LineColor), LineColor);
            }

            if (CellBackground.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString(nameof(CellBackground), CellBackground);
            }

            if (HeaderBackground.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString(nameof(HeaderBackground), HeaderBackground);
            }

            if (TimeColumnBackground.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString(nameof(TimeColumnBackground), TimeColumnBackground);
            }

            // Enum values are written by name, such as Monday, and booleans as "True" or "False".
            writer.WriteAttributeString(nameof(FirstDayOfWeek), FirstDayOfWeek.ToString());
            writer.WriteAttributeString(nameof(HeaderDateFormat), HeaderDateFormat.ToString());
            writer.WriteAttributeString(nameof(LimitDisplayedTime), LimitDisplayedTime.ToString());
            writer.WriteAttributeString(nameof(StartHour), StartHour.ToString());
            writer.WriteAttributeString(nameof(EndHour), EndHour.ToString());

            if (TodayHighlightColor.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString(nameof(TodayHighlightColor), TodayHighlightColor);
            }

            // Written in every case, like the other boolean above.
            writer.WriteAttributeString(nameof(AllowOverlapping), AllowOverlapping.ToString());

            // Passes scriptBinder, which may now hold the Source binding, to the base overload.
            ToXaml(writer, scriptBinder);

            // Closes the element opened at the start of this method.
            WriteEndElement(writer);
        }
    }
}
