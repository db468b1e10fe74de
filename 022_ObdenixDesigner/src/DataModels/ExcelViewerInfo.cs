/*
 * Describes an Excel chart control for the designer. It holds a data resource, a chart, a
 * worksheet, a reload interval and six font settings, shows them in the property grid, and writes
 * them out as a controls:ObdenixExcelViewer XAML element. The constructor gives all six fonts
 * DefaultFonts.Default and sets a 300 by 200 size. CloneOverride and CloneProperties together
 * build a copy: the resource is cloned and the other values are assigned directly. Validation only
 * warns when no chart is chosen, and the font attributes reach the XAML only while
 * OverrideDefaults is on.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Text.Json.Serialization;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.JSON;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Excel Viewer")]
    [LocalizedDisplayName(nameof(Resources._General_ExcelChart))]
    [DisplayIcon("pb_control_excel_chart")]
    [AssociatedMock(typeof(ExcelViewerMock))]
    [AssociatedVisual(typeof(ExcelViewerItem))]
    [AssociatedEvent("Tapped", typeof(RoutedEventArgsMock))]
    [PbControlEditor(typeof(ExcelViewerInfoEditor), typeof(MultipleExcelViewerInfoEditor))]
    class ExcelViewerInfo : ControlInfo, IFontBasedControl
    {
        /// <summary>
        /// Backing fields for the properties below. They are assigned only inside the property
        /// setters, so every change goes through SetProperty.
        /// </summary>
        private ResourceInfo _resource;
        private int _refreshTime;
        private string _workSheet;
        private string _chart;
        private bool _overrideDefaults;
        private string _font;
        private string _legendFont;
        private string _primaryAxisFont;
        private string _primaryAxisLabelFont;
        private string _secondaryAxisFont;
        private string _secondaryAxisLabelFont;

        /// <summary>
        /// Display.Order sorts properties within one GroupName. The General group here uses 3 to 6
        /// (Resource, Chart, RefreshTime, WorkSheet), and the Appearance group uses 0 to 6, with
        /// OverrideDefaults at 0 ahead of the six fonts.
        /// </summary>
        [Display(
            Name = nameof(Resources._General_Data_Resource),
            GroupName = nameof(Resources._General_General),
            Order = 3,
            ResourceType = typeof(Resources))]
        [Category("Gen")]
        [JsonConverter(typeof(SharedResourceInfoJsonConverter))]
        public ResourceInfo Resource
        {
            get => _resource;
            set => SetProperty(value, ref _resource);
        }

        [Display(
            Name = nameof(Resources._General_Chart),
            GroupName = nameof(Resources._General_General),
            Order = 4,
            ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(ExcelViewerFileIdPropertyEditor), typeof(ExcelViewerFileIdPropertyEditor))]
        public string? Chart
        {
            get => _chart;
            set => SetProperty(value, ref _chart);
        }

        [Display(
            Name = nameof(Resources._General_ReloadInterval),
            GroupName = nameof(Resources._General_General),
            Description = nameof(Resources._General_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_),
            Order = 5,
            ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        public int RefreshTime
        {
            get => _refreshTime;
            set => SetProperty(value, ref _refreshTime);
        }

        [Display(
            Name = nameof(Resources._General_Worksheet),
            GroupName = nameof(Resources._General_General),
            Description = nameof(Resources.ExcelViewerInfo_ExcelWorksheet),
            Order = 6,
            ResourceType = typeof(Resources))]
        [Category("Gen")]
        public string? WorkSheet
        {
            get => _workSheet;
            set => SetProperty(value, ref _workSheet);
        }

        [Display(
            Name = nameof(Resources.ExcelViewerInfo_OverrideDefaults),
            GroupName = nameof(Resources._General_Appearance),
            Order = 0,
            ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyle]
        public bool OverrideDefaults
        {
            get => _overrideDefaults;
            set => SetProperty(value, ref _overrideDefaults);
        }

        [Display(
            Name = nameof(Resources._General_Font),
            GroupName = nameof(Resources._General_Appearance),
            Order = 1,
            ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        [CopyableStyle]
        public string? Font
        {
            get => _font;
            set => SetProperty(value, ref _font);
        }

        [Display(
            Name = nameof(Resources._General_LegendFont),
            GroupName = nameof(Resources._General_Appearance),
            Order = 2,
            ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        [CopyableStyle]
        public string? LegendFont
        {
            get => _legendFont;
            set => SetProperty(value, ref _legendFont);
        }

        [Display(
            Name = nameof(Resources.ExcelViewerInfo_PrimaryAxisFont),
            GroupName = nameof(Resources._General_Appearance),
            Order = 3,
            ResourceType = typeof(Resources))]
        [Category("App")]
        [DisplayName("Primary Axis Font")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        [CopyableStyle]
        public string? PrimaryAxisFont
        {
            get => _primaryAxisFont;
            set => SetProperty(value, ref _primaryAxisFont);
        }

        [Display(
            Name = nameof(Resources._General_PrimaryAxisLabelFont),
            GroupName = nameof(Resources._General_Appearance),
            Order = 4,
            ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        [CopyableStyle]
        public string? PrimaryAxisLabelFont
        {
            get => _primaryAxisLabelFont;
            set => SetProperty(value, ref _primaryAxisLabelFont);
        }

        [Display(
            Name = nameof(Resources.ExcelViewerInfo_SecondaryAxisFont),
            GroupName = nameof(Resources._General_Appearance),
            Order = 5,
            ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        [CopyableStyle]
        public string? SecondaryAxisFont
        {
            get => _secondaryAxisFont;
            set => SetProperty(value, ref _secondaryAxisFont);
        }

        [Display(
            Name = nameof(Resources._General_SecondaryAxisLabelFont),
            GroupName = nameof(Resources._General_Appearance),
            Order = 6,
            ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        [CopyableStyle]
        public string? SecondaryAxisLabelFont
        {
            get => _secondaryAxisLabelFont;
            set => SetProperty(value, ref _secondaryAxisLabelFont);
        }

        /// <summary>
        /// Defaults are set through the property setters, so each one passes through SetProperty.
        /// OverrideDefaults starts false, so the default fonts stay in the model but are not
        /// emitted to XAML until it is switched on.
        /// </summary>
        public ExcelViewerInfo()
        {
            OverrideDefaults = false;
            Font = DefaultFonts.Default;
            LegendFont = DefaultFonts.Default;
            PrimaryAxisFont = DefaultFonts.Default;
            PrimaryAxisLabelFont = DefaultFonts.Default;
            SecondaryAxisFont = DefaultFonts.Default;
            SecondaryAxisLabelFont = DefaultFonts.Default;
            Width = 300;
            Height = 200;
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();
        }

        /// <summary>
        /// Runs the base update first. Then it passes each of the five chart-specific fonts through
        /// BindingHelper.UpdateStyleName with the old and new style names, and stores the result
        /// back through the setter.
        /// </summary>
        public override void UpdateStyleReferences(string oldName, string newName)
        {
            base.UpdateStyleReferences(oldName, newName);
            LegendFont = BindingHelper.UpdateStyleName(LegendFont, oldName, newName);
            PrimaryAxisFont = BindingHelper.UpdateStyleName(PrimaryAxisFont, oldName, newName);
            PrimaryAxisLabelFont = BindingHelper.UpdateStyleName(PrimaryAxisLabelFont, oldName, newName);
            SecondaryAxisFont = BindingHelper.UpdateStyleName(SecondaryAxisFont, oldName, newName);
            SecondaryAxisLabelFont = BindingHelper.UpdateStyleName(SecondaryAxisLabelFont, oldName, newName);
        }

        /// <summary>
        /// Returns a fresh instance that still carries the constructor defaults (fonts, 300 by 200
        /// size, margin) until values are copied onto it.
        /// </summary>
        protected override object CloneOverride() => new ExcelViewerInfo();

        /// <summary>
        /// Copies every chart setting onto the clone and passes the result to base.CloneProperties
        /// for the inherited properties. Strings, the int and the bool are plain assignments.
        /// </summary>
        protected override object CloneProperties(object clone) => base.CloneProperties(clone.As<ExcelViewerInfo>(c =>
        {
            // Resource goes through its own Clone. A null Resource stays null through ?., and the
            // as cast gives null if Clone returns something that is not a ResourceInfo.
            c.Resource = Resource?.Clone() as ResourceInfo;
            c.RefreshTime = RefreshTime;
            c.WorkSheet = WorkSheet;
            c.Chart = Chart;
            c.OverrideDefaults = OverrideDefaults;
            c.Font = Font;
            c.LegendFont = LegendFont;
            c.PrimaryAxisFont = PrimaryAxisFont;
            c.PrimaryAxisLabelFont = PrimaryAxisLabelFont;
            c.SecondaryAxisFont = SecondaryAxisFont;
            c.SecondaryAxisLabelFont = SecondaryAxisLabelFont;
        }));

        /// <summary>
        /// Appends this control's own property names, then shared ones such as Title, Background,
        /// Padding and TappedEvent, to the list from the base class. It returns that same list
        /// instance.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var properties = base.GetPropertiesForGrid(isDragging);

            properties.Add(nameof(RefreshTime));
            properties.Add(nameof(WorkSheet));
            properties.Add(nameof(Chart));
            properties.Add(nameof(OverrideDefaults));
            properties.Add(nameof(Font));
            properties.Add(nameof(LegendFont));
            properties.Add(nameof(PrimaryAxisFont));
            properties.Add(nameof(PrimaryAxisLabelFont));
            properties.Add(nameof(SecondaryAxisFont));
            properties.Add(nameof(SecondaryAxisLabelFont));
            properties.Add(nameof(Title));
            properties.Add(nameof(Subtitle));
            properties.Add(nameof(ShadowDepth));
            properties.Add(nameof(Background));
            properties.Add(nameof(Padding));
            properties.Add(nameof(TappedEvent));

            return properties;
        }

        /// <summary>
        /// Runs the base checks first. A null or empty Chart then adds a warning, not an error.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (Chart.IsNullOrEmpty())
            {
                messages.AddWarning("No chart defined for Excel Chart control.");
            }
        }

        /// <summary>
        /// Passes this control's Resource, the resource being asked about and
        /// ResourceInfoTypes.Excel to BindingHelper.ContainsResource, and returns its answer.
        /// </summary>
        public override bool IsResourceElementUsed(ResourceInfo resource) => BindingHelper.ContainsResource(Resource, resource, ResourceInfoTypes.Excel, this, true);

        /// <summary>
        /// All attribute writes come before Resource?.ToXml and the binder pass. An XmlWriter
        /// accepts an element's attributes only before any of its content is written.
        /// </summary>
        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixExcelViewer");
            base.ToXaml(writer);

            // WorkSheet and Chart are written on every call, unlike the fonts, which depend on
            // OverrideDefaults.
            writer.WriteAttributeString("WorkSheet", WorkSheet);
            writer.WriteAttributeString("Chart", Chart);
            // Example: with OverrideDefaults false, none of the six font attributes is written.
            // With it true and only LegendFont empty, the other five are written and LegendFont is
            // left out.
            if (OverrideDefaults)
            {
                if (Font.IsNotNullOrEmpty())
                {
                    writer.WriteAttributeString("Font", Font);
                }

                if (LegendFont.IsNotNullOrEmpty())
                {
                    writer.WriteAttributeString("LegendFont", LegendFont);
                }

                if (PrimaryAxisFont.IsNotNullOrEmpty())
                {
                    writer.WriteAttributeString("PrimaryAxisFont", PrimaryAxisFont);
                }

                if (PrimaryAxisLabelFont.IsNotNullOrEmpty())
                {
                    writer.WriteAttributeString("PrimaryAxisLabelFont", PrimaryAxisLabelFont);
                }

                if (SecondaryAxisFont.IsNotNullOrEmpty())
                {
                    writer.WriteAttributeString("SecondaryAxisFont", SecondaryAxisFont);
                }

                if (SecondaryAxisLabelFont.IsNotNullOrEmpty())
                {
                    writer.WriteAttributeString("SecondaryAxisLabelFont", SecondaryAxisLabelFont);
                }
            }

            // Resource is optional; when it is null, nothing is written for it.
            Resource?.ToXml(writer);

            // A new ScriptBinder is created on each call and handed to the ToXaml overload that
            // takes a binder. WriteEndElement closes the element after that.
            var binder = new ScriptBinder();
            ToXaml(writer, binder);
            WriteEndElement(writer);
        }
    }
}
