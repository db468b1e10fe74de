/*
 * Describes a timeline grid control in the designer: it holds the control's settings, checks them,
 * reports and renames the data elements it binds to, and exports them as a
 * controls:ObdenixTimelineGrid element. Each setting is a property whose setter goes through
 * SetProperty on a private backing field, and the constructor seeds defaults, some taken from the
 * current theme and the current clock. Cloning has two steps: CloneOverride builds a fresh
 * instance, then CloneProperties copies this control's values onto it before the base class
 * handles it. ToXaml gets the package from ObjectContext to resolve bound data elements, so the
 * bindings in Source, StartLimit, EndLimit and TimeSource decide which attributes are written and
 * in what form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Utility;
using Obdenix.Localization;
using Syncfusion.Data.Extensions;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("MainWindow_TimelineGrid")]
    [DisplayIcon("pb_control_timeline_grid")]
    [AssociatedMock(typeof(TimelineGridMock))]
    [AssociatedVisual(typeof(TimelineGridItem))]
    [PbControlEditor(typeof(TimelineGridInfoEditor), typeof(MultipleTimelineGridInfoEditor))]
    [DebuggerDisplay("Timeline Grid")]
    internal class TimelineGridInfo : ControlInfo, IFontBasedControl
    {
        #region construction

        /// <summary>
        /// Sets the defaults for a newly placed control. Source is not set here, so its backing
        /// field stays null until something assigns it, while TimeSource starts as an empty string.
        /// </summary>
        public TimelineGridInfo()
        {
            Width = 300;
            Height = 200;
            Margin = new ThicknessInfo(10, 10);

            CellPadding = new ThicknessInfo(5, 5, 5, 5);
            Font = DefaultFonts.Default;

            ColumnNameCaption = "Caption";
            ColumnNameColor = "Color";
            ColumnNameDuration = "Timestamp";
            // The fallback and empty colors are read from the theme active when the control is
            // constructed, so controls created under different themes start with different stored
            // colors.
            MappingFallbackColor = PackageThemeService.GetCurrentThemeStyle().Background2;
            Padding = new PaddingInfo();

            InputType = TimelineType.Timestamp;
            DataFormat = "yyyyMMddHHmmss";
            VisualFormat = "dd.MM.yyy HH:mm:ss";
            LimitTimeline = false;
            // Both limits are taken from the clock at construction in the same compact format as
            // DataFormat; for example, a control created at 14:30 on a given day gets an end limit
            // two hours later, 16:30 on that day, as a fourteen-digit string.
            StartLimit = DateTime.Now.ToString("yyyyMMddHHmmss");
            EndLimit = DateTime.Now.AddHours(2).ToString("yyyyMMddHHmmss");
            BorderRadius = 6;
            ShowLabel = true;
            LabelAlignment = TimelineLabelAlignment.Left;
            LabelOrientation = TimelineLabelOrientation.Horizontal;
            EmptyColor = PackageThemeService.GetCurrentThemeStyle().Background3;
            ShowCurrentTime = true;
            RefreshTime = 60;
            TimeSource = "";
        }

        /// <summary>
        /// Returns a fresh instance that carries only the constructor defaults; CloneProperties
        /// then overwrites the values that belong to this class.
        /// </summary>
        protected override object CloneOverride()
        {
            return new Obdenix.Designer.DataModels.TimelineGridInfo();
        }
        /// <summary>
        /// Copies every setting of this class onto the clone through its property setters inside
        /// the As callback, then passes the clone on to base.CloneProperties for the settings the
        /// base class owns.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<TimelineGridInfo>(c =>
            {
                c.Source = Source;
                c.CellPadding = CellPadding;
                c.Font = Font;
                c.ColumnNameCaption = ColumnNameCaption;
                c.ColumnNameColor = ColumnNameColor;
                c.ColumnNameDuration = ColumnNameDuration;
                c.ValueToColorMapping = ValueToColorMapping;
                c.MappingFallbackColor = MappingFallbackColor;
                c.InputType = InputType;
                c.DataFormat = DataFormat;
                c.VisualFormat = VisualFormat;
                c.LimitTimeline = LimitTimeline;
                c.StartLimit = StartLimit;
                c.EndLimit = EndLimit;
                c.BorderRadius = BorderRadius;
                c.ShowLabel = ShowLabel;
                c.LabelAlignment = LabelAlignment;
                c.LabelOrientation = LabelOrientation;
                c.EmptyColor = EmptyColor;
                c.ShowCurrentTime = ShowCurrentTime;
                c.RefreshTime = RefreshTime;
                c.TimeSource = TimeSource;
            }));
        }

        #endregion
        #region validation

        /// <summary>
        /// Adds this control's errors to the messages gathered by the base class; it never stops
        /// early, so both errors can be reported together.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (Source.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("TimelineGridInfo_SourcePropertyMustBeDefinedForTimelineGrid_"));
            }
            // This check only applies in timestamp mode when the current-time marker is on. The
            // constructor turns both of those on and leaves TimeSource empty, so a new control
            // reports this error until a time source is set.
            if (InputType == TimelineType.Timestamp && ShowCurrentTime && TimeSource.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("TimelineGridInfo_TimeSourcePropertyMustBeDefinedForTimelineGridWhenCurrentTimeEnabled_"));
            }
        }

        #endregion
        #region export functions

        /// <summary>
        /// Appends this control's property names to the list from the base class. The grid works
        /// from these names, so a property left out of this list is not offered there.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList props = base.GetPropertiesForGrid(isDragging);

            props.Add(nameof(Source));
            props.Add(nameof(InputType));
            props.Add(nameof(DataFormat));
            props.Add(nameof(VisualFormat));
            props.Add(nameof(LimitTimeline));
            props.Add(nameof(StartLimit));
            props.Add(nameof(EndLimit));
            props.Add(nameof(BorderRadius));
            props.Add(nameof(CellPadding));
            props.Add(nameof(Font));
            // Added as a literal string because no property of that name is declared in this
            // class.
            props.Add("BodyBackground");
            props.Add(nameof(ColumnNameCaption));
            props.Add(nameof(ColumnNameColor));
            props.Add(nameof(ColumnNameDuration));
            props.Add(nameof(ValueToColorMapping));
            props.Add(nameof(MappingFallbackColor));
            props.Add(nameof(Title));
            props.Add(nameof(Subtitle));
            props.Add(nameof(ShadowDepth));
            props.Add(nameof(Background));
            props.Add(nameof(Padding));
            props.Add(nameof(ShowLabel));
            props.Add(nameof(TimeSource));
            props.Add(nameof(LabelAlignment));
            props.Add(nameof(LabelOrientation));
            props.Add(nameof(EmptyColor));
            props.Add(nameof(ShowCurrentTime));
            props.Add(nameof(RefreshTime));
            return props;
        }

        /// <summary>
        /// Only the Source binding is searched; a null element passes a null name on instead of
        /// throwing here.
        /// </summary>
        public override bool IsDataElementUsed(DataElementInfo element)
        {
            return BindingHelper.ContainsElementName(Source, element?.Name, this, true);
        }

        /// <summary>
        /// Font holds a style name, so a plain string comparison tells whether the style is this
        /// control's caption font. Conditional formatting rules are checked next.
        /// </summary>
        public override bool IsStyleElementUsed(StyleInfo style)
        {
            return
                string.Equals(Font, style.Name) ||
                BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting);
        }

        /// <summary>
        /// Reads references only from Source, the same property that IsDataElementUsed and
        /// UpdateDataElementReferences work on.
        /// </summary>
        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferences(Source, this, true);
        }

        /// <summary>
        /// Renames the element inside the Source binding only; the strings in StartLimit, EndLimit
        /// and TimeSource are not passed to this call.
        /// </summary>
        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            BindingHelper.UpdateElementName(nameof(Source), oldName, newName, this, true);
        }

        // refresh

        public void RefreshAvailableColumnNameCaptions()
        {
            // Rebuilds the column choices from the element that Source is bound to. When Source
            // yields no binding, the current list is left as it is.
            System.Windows.Data.Binding binding = BindingHelper.GetBinding(Source);
            if (binding != null)
            {
                ListElementInfo listElement = binding.Source as ListElementInfo;
                // A binding to anything other than a list element leaves no columns to offer, so
                // the choices become an empty collection.
                if (listElement == null)
                {
                    AvailableColumnNameCaptions = new ObservableCollection<string>();
                    SetProperty(AvailableColumnNameCaptions, ref _availableColumnNameCaptions, nameof(AvailableColumnNameCaptions));

                }
                else
                {
                    // Takes one entry per column, in the order the list element's Columns
                    // collection gives.
                    AvailableColumnNameCaptions = listElement.Columns
                      .Select(column => column.Name)
                      .ToObservableCollection();
                    SetProperty(AvailableColumnNameCaptions, ref _availableColumnNameCaptions, nameof(AvailableColumnNameCaptions));

                }
                
            }

        }

        /// <summary>
        /// Writes the runtime ObdenixTimelineGrid element. All attribute writes have to come
        /// before the child content written by ToXaml(writer, null), because XmlWriter accepts
        /// attributes only while the start tag is still open.
        /// </summary>
        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixTimelineGrid");
            // The base class writes its attributes while the start tag is still open.
            base.ToXaml(writer);
            PackageInfo package = ObjectContext.Get<PackageInfo>();
            // Without a parseable binding in Source, none of this control's own attributes are
            // written; only the base attributes and the child content come out.
            var designerBinding = DesignerBinding.Parse(Source, false);
            if (designerBinding != null)
            {
                ListElementInfo listElementInfo = package.Data.Elements[designerBinding.ElementName] as ListElementInfo;
                // The Source attribute and the duration column are written only when the bound
                // element is a list with at least one column. For Source bound to element Orders
                // with path Start, this gives Source as {Binding Orders} and ColumnNameDuration as
                // Start.
                if (listElementInfo != null && listElementInfo.Columns != null && listElementInfo.Columns.Count > 0)
                {
                    writer.WriteAttributeString(nameof(Source), "{{Binding {0}}}".ReplaceWith(designerBinding.ElementName));
                    // A path in the Source binding takes priority over the ColumnNameDuration
                    // property.
                    if (!string.IsNullOrEmpty(designerBinding.Path))
                    {
                        writer.WriteAttributeString(nameof(ColumnNameDuration), designerBinding.Path);
                    }
                    else
                    {
                        writer.WriteAttributeString(nameof(ColumnNameDuration), ColumnNameDuration);
                    }
                }

                // Everything from here on depends only on the Source binding being parseable, not
                // on the bound element being a list with columns.
                writer.WriteAttributeString(nameof(InputType), InputType.ToString());
                // Formats, limits and the empty color are written only in timestamp mode. The
                // limits are written whether LimitTimeline is on or off.
                if (InputType == TimelineType.Timestamp)
                {
                    writer.WriteAttributeString(nameof(DataFormat), DataFormat);
                    writer.WriteAttributeString(nameof(VisualFormat), VisualFormat);
                    writer.WriteAttributeString(nameof(LimitTimeline), LimitTimeline.ToString());

                    // Each limit can be either a binding or a literal timestamp string; parsing
                    // decides which.
                    var startLimit = DesignerBinding.Parse(StartLimit, false);
                    var endLimit = DesignerBinding.Parse(EndLimit, false);
                    // A limit becomes binding markup only when it names an
                    // ObdenixStringElementInfo. Any other text, such as the default fourteen-digit
                    // timestamp, is written as it stands.
                    if (startLimit != null && package.Data.Elements[startLimit.ElementName] is ObdenixStringElementInfo)
                    {
                        writer.WriteAttributeString(nameof(StartLimit), "{{Binding {0}}}".ReplaceWith(startLimit.ElementName));
                    }
                    else
                    {
                        writer.WriteAttributeString(nameof(StartLimit), StartLimit);
                    }
                    if (endLimit != null && package.Data.Elements[endLimit.ElementName] is ObdenixStringElementInfo)
                    {
                        writer.WriteAttributeString(nameof(EndLimit), "{{Binding {0}}}".ReplaceWith(endLimit.ElementName));
                    }
                    else
                    {
                        writer.WriteAttributeString(nameof(EndLimit), EndLimit);
                    }

                    writer.WriteAttributeString(nameof(EmptyColor), EmptyColor);
                }

                writer.WriteAttributeString(nameof(BorderRadius), BorderRadius.ToString());
                writer.WriteAttributeString(nameof(ShowLabel), ShowLabel.ToString());
                writer.WriteAttributeString(nameof(LabelAlignment), LabelAlignment.ToString());
                writer.WriteAttributeString(nameof(LabelOrientation), LabelOrientation.ToString());
                writer.WriteAttributeString(nameof(CellPadding), CellPadding.ToString());

                // Optional values are left out when unset, so the runtime control falls back to
                // its own defaults for them.
                if (ValueToColorMapping != null)
                {
                    writer.WriteAttributeString(nameof(ValueToColorMapping), ValueToColorMapping);
                }
                if (!MappingFallbackColor.IsNullOrEmpty())
                {
                    writer.WriteAttributeString(nameof(MappingFallbackColor), MappingFallbackColor);
                }
                if (!string.IsNullOrEmpty(Font))
                {
                    writer.WriteAttributeString(nameof(Font), Font);
                }
                // These two colors are not stored on the control; they come from the theme active
                // at export time.
                writer.WriteAttributeString("EmptyStateBackground", PackageThemeService.GetCurrentThemeStyle().Background3);
                writer.WriteAttributeString("EmptyStateForeground", PackageThemeService.GetCurrentThemeStyle().Foreground);
                writer.WriteAttributeString(nameof(ColumnNameCaption), ColumnNameCaption);
                writer.WriteAttributeString(nameof(ColumnNameColor), ColumnNameColor);
                // ShowCurrentTime, RefreshTime and TimeSource are written only together. If
                // ShowCurrentTime is off or TimeSource is empty, none of the three appear.
                if (ShowCurrentTime && !TimeSource.IsNullOrEmpty())
                {
                    writer.WriteAttributeString(nameof(ShowCurrentTime), ShowCurrentTime.ToString());
                    writer.WriteAttributeString(nameof(RefreshTime), RefreshTime.ToString());
                    // If TimeSource does not parse as a binding, ShowCurrentTime and RefreshTime
                    // are still written but TimeSource is left out.
                    var timeSource = DesignerBinding.Parse(TimeSource, false);
                    if (timeSource != null)
                    {
                        // Unlike Source and the limits, the time source is written as the bare
                        // element name, not as binding markup.
                        writer.WriteAttributeString(nameof(TimeSource), timeSource.ElementName);
                    }
                }
                
            
            }
            // Child content has to follow the attributes above, and the element is closed only
            // after it has been written.
            ToXaml(writer, null);
            WriteEndElement(writer);
        }


        
        #endregion
        #region properties

        [DefaultDialog]
        [Display(Name = "_General_DataSource", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Editor(typeof(ItemsSourcePropertyEditor), typeof(ItemsSourcePropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Columns")]
        [Category("Gen")]
        public string Source
        {
            get => _source;
            // Null is stored as an empty string, so Source is never null after this setter runs;
            // the other string setters keep null as given.
            set => SetProperty(value ?? string.Empty, ref _source, nameof(Source));
        }

        public TimelineType InputType
        {
            get => _inputType;
            set => SetProperty(value, ref _inputType, nameof(InputType));
        }

        public string DataFormat
        {
            get => _dataFormat;
            set => SetProperty(value, ref _dataFormat, nameof(DataFormat));
        }

        [CopyableStyle]
        public string VisualFormat
        {
            get => _visualFormat;
            set => SetProperty(value, ref _visualFormat, nameof(VisualFormat));
        }

        public bool LimitTimeline
        {
            get => _limitTimeline;
            set => SetProperty(value, ref _limitTimeline, nameof(LimitTimeline));
        }

        /// <summary>
        /// Holds either a literal timestamp in DataFormat or a binding to a string element; ToXaml
        /// tells the two apart when exporting.
        /// </summary>
        [Display(Name = "_General_DataSource", GroupName = "_General_Layout", Order = 4, ResourceType = typeof(Resources))]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "String")]
        public string StartLimit
        {
            get => _startLimit;
            set => SetProperty(value, ref _startLimit, nameof(StartLimit));
        }

        [Display(Name = "_General_Data_Value", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Editor(typeof(ComboBoxPropertyEditor), typeof(ComboBoxPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Time")]
        public string TimeSource
        {
            get => _timeSource;
            set => SetProperty(value, ref _timeSource, nameof(TimeSource));
        }

        [CopyableStyle]
        public bool ShowCurrentTime
        {
            get => _showCurrentTime;
            set => SetProperty(value, ref _showCurrentTime, nameof(ShowCurrentTime));
        }
        [Display(Name = "_General_DataSource", GroupName = "_General_Layout", Order = 4, ResourceType = typeof(Resources))]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "String")]
        [CopyableStyle]
        public string EndLimit
        {
            get => _endLimit;
            set => SetProperty(value, ref _endLimit, nameof(EndLimit));
        }

        [CopyableStyle]
        public int BorderRadius
        {
            get => _borderRadius;
            set => SetProperty(value, ref _borderRadius, nameof(BorderRadius));
        }
              

        [CopyableStyle]
        public TimelineLabelAlignment LabelAlignment
        {
            get => _labelAlignment;
            set => SetProperty(value, ref _labelAlignment, nameof(LabelAlignment));
        }

        [CopyableStyle]
        public TimelineLabelOrientation LabelOrientation
        {
            get => _labelOrientation;
            set => SetProperty(value, ref _labelOrientation, nameof(LabelOrientation));
        }

        [CopyableStyle]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        public string EmptyColor
        {
            get => _emptyColor;
            set => SetProperty(value, ref _emptyColor, nameof(EmptyColor));
        }

        [CopyableStyle]
        public bool ShowLabel
        {
            get => _showLabel;
            set => SetProperty(value, ref _showLabel, nameof(ShowLabel));
        }

        /// <summary>
        /// Exported unchanged when not null; the attribute also links it to a converter for
        /// timeline grid color mappings.
        /// </summary>
        [Display(Name = "TimelineGridInfo_Mapping", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [ProjectColor(typeof(Utility.ProjectColorsConverters.TimelineGridColorMappingConvertor))]
        [Category("Gen")]
        [CopyableStyle]
        public string ValueToColorMapping
        {
            get => _valueToColorMapping;
            set => SetProperty(value, ref _valueToColorMapping, nameof(ValueToColorMapping));
        }

        [Display(Name = "TimelineGridInfo_MappingFallbackColor", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [CopyableStyle]
        public string MappingFallbackColor
        {
            get => _mappingFallbackColor;
            set => SetProperty(value, ref _mappingFallbackColor, nameof(MappingFallbackColor));
        }

        /// <summary>
        /// Not serialized to JSON; it is only refilled by RefreshAvailableColumnNameCaptions and
        /// stays null until that runs or the property is set.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<string> AvailableColumnNameCaptions
        {
            get => _availableColumnNameCaptions;
            set => SetProperty(value, ref _availableColumnNameCaptions, nameof(AvailableColumnNameCaptions));
        }


        [DefaultDialog]
        [Display(Name = "TimelineGridInfo_CaptionColumnName", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(typeof(string))]
        public string ColumnNameCaption
        {
            get => _columnNameCaption;
            set => SetProperty(value, ref _columnNameCaption, nameof(ColumnNameCaption));
        }

        /// <summary>
        /// A whole number of seconds edited with an unsigned up-down editor. It is exported only
        /// together with ShowCurrentTime and a non-empty TimeSource.
        /// </summary>
        [Display(Name = "_General_ReloadInterval", GroupName = "_General_General", Description = "_General_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_", Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        public int RefreshTime
        {
            get => _refreshTime;
            set => SetProperty(value, ref _refreshTime, nameof(RefreshTime));
        }

        [Display(Name = "TimelineGridInfo_ColorColumnName", GroupName = "_General_General", Order = 6, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(ColumnEditor), typeof(ColumnEditor))]
        [CopyableStyle]
        public string ColumnNameColor
        {
            get => _columnNameColor;
            set => SetProperty(value, ref _columnNameColor, nameof(ColumnNameColor));
        }

        /// <summary>
        /// Used in the export only when the Source binding carries no path and the bound list has
        /// columns.
        /// </summary>
        public string ColumnNameDuration
        {
            get => _columnNameDuration;
            set => SetProperty(value, ref _columnNameDuration, nameof(ColumnNameDuration));
        }

        [Display(Name = "TimelineGridInfo_CaptionFont", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [CopyableStyle]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        public string Font
        {
            get => _font;
            set => SetProperty(value, ref _font, nameof(Font));
        }

        [Display(Name = "_General_CellPadding", GroupName = "_General_Layout", Order = 4, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [CopyableStyle]
        public ThicknessInfo CellPadding
        {
            get => _cellPadding;
            set => SetProperty(value, ref _cellPadding, nameof(CellPadding));
        }

        #endregion
        #region members

        /// <summary>
        /// Backing fields for the properties above. Each one is changed only through SetProperty in
        /// its property setter, so change notifications go out with the property's name.
        /// </summary>
        private string _source;
        private TimelineType _inputType;
        private string _dataFormat;
        private string _visualFormat;
        private bool _limitTimeline;
        private string _startLimit;
        private string _endLimit;
        private int _borderRadius;
        private TimelineLabelOrientation _labelOrientation;
        private ThicknessInfo _cellPadding;
        private string _valueToColorMapping;
        private string _mappingFallbackColor;
        private string _columnNameCaption;
        private string _columnNameColor;
        private string _columnNameDuration ;
        private string _font;
        private string _timeSource;
        private bool _showCurrentTime;
        private bool _showLabel;
        private string _emptyColor;
        private TimelineLabelAlignment _labelAlignment;
        private int _refreshTime;
        /// <summary>
        /// Derived from the bound list rather than edited directly, which is why it is not included
        /// in cloning or export.
        /// </summary>
        private ObservableCollection<string> _availableColumnNameCaptions;
        #endregion
    }

}
