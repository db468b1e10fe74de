/*
 * Holds the designer settings of a 3D model viewer control: its model resource, flags, highlight
 * colour and a parts-list binding. Every setter goes through SetProperty, and clones copy each
 * setting, with a fresh copy of the resource. ToXaml writes the element in a fixed order: first
 * the common attributes from the base class, then the model and flags, then the parts-list
 * attributes. The parts-list attributes are written only when Source parses to a binding whose
 * package element is a list with at least one column.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.JSON;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Designer model for the 3D model viewer; it holds the model resource, interaction flags,
    /// highlight colour and the parts-list binding, and writes them out as a ObdenixStepViewer
    /// element.
    /// </summary>
    [DebuggerDisplay("STEP Viewer: {Resource.Path}")]
    [LocalizedDisplayName("MainWindow_StepViewer")]
    [DisplayIcon("pb_control_step_viewer")]
    [AssociatedVisual(typeof(StepViewerItem))]
    [AssociatedMock(typeof(StepViewerMock))]
    [PbControlEditor(typeof(StepViewerInfoEditor), typeof(MultipleStepViewerInfoEditor))]
    internal class StepViewerInfo : ControlInfo
    {
        private ResourceInfo _resource;
        /// <summary>
        /// Defaults to true, and ToXaml writes it in both states.
        /// </summary>
        private bool _interactive = true;
        private bool _fullPower;
        /// <summary>
        /// Default highlight colour for a new viewer; it is left out of the XAML only when it is
        /// cleared to null or empty.
        /// </summary>
        private string _activeColor = "#FF8C00";
        /// <summary>
        /// Starts as null because the constructor never assigns Source; once set through the
        /// property it is never null.
        /// </summary>
        private string _source;
        private string _columnNameName;
        private string _columnNameGroup;
        private string _columnNameVisible;
        private string _columnNameActive;

        /// <summary>
        /// Sets the default size of a newly dropped viewer; clones start from these values and then
        /// have them overwritten in CloneProperties.
        /// </summary>
        public StepViewerInfo()
        {
            Width = 600;
            Height = 450;
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();
        }

        [Display(Name = "StepViewerInfo_ModelSource", GroupName = "_General_General", Description = "StepViewerInfo_ModelSource_Description", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(StepResourcePropertyEditor), typeof(StepResourcePropertyEditor))]
        [JsonConverter(typeof(SharedResourceInfoJsonConverter))]
        public ResourceInfo Resource
        {
            get => _resource;
            set => SetProperty(value, ref _resource, "Resource", true);
        }

        [Display(Name = "StepViewerInfo_Interactive", GroupName = "_General_General", Description = "StepViewerInfo_Interactive_Description", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [CopyableStyle]
        public bool Interactive
        {
            get => _interactive;
            set => SetProperty(value, ref _interactive, "Interactive");
        }

        [Display(Name = "_General_DataSource", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(ItemsSourcePropertyEditor), typeof(ItemsSourcePropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlListValuePropertyEditor))]
        [DefaultDialog]
        public string Source
        {
            get => _source;
            // Null is stored as an empty string, so reading code sees either text or empty after
            // the first assignment.
            set => SetProperty(value ?? string.Empty, ref _source, "Source");
        }

        [Display(Name = "StepViewerInfo_ColumnNameName", GroupName = "_General_General", Description = "StepViewerInfo_ColumnNameName_Description", Order = 6, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ItemsSource(typeof(string))]
        public string ColumnNameName
        {
            get => _columnNameName;
            // Unlike Source, the column-name setters keep null, which WriteColumnAttribute treats
            // the same as empty.
            set => SetProperty(value, ref _columnNameName, "ColumnNameName");
        }

        [Display(Name = "StepViewerInfo_ColumnNameGroup", GroupName = "_General_General", Description = "StepViewerInfo_ColumnNameGroup_Description", Order = 7, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ItemsSource(typeof(string))]
        public string ColumnNameGroup
        {
            get => _columnNameGroup;
            set => SetProperty(value, ref _columnNameGroup, "ColumnNameGroup");
        }

        [Display(Name = "StepViewerInfo_ColumnNameVisible", GroupName = "_General_General", Description = "StepViewerInfo_ColumnNameVisible_Description", Order = 8, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ItemsSource(typeof(string))]
        public string ColumnNameVisible
        {
            get => _columnNameVisible;
            set => SetProperty(value, ref _columnNameVisible, "ColumnNameVisible");
        }

        [Display(Name = "StepViewerInfo_ColumnNameActive", GroupName = "_General_General", Description = "StepViewerInfo_ColumnNameActive_Description", Order = 9, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ItemsSource(typeof(string))]
        public string ColumnNameActive
        {
            get => _columnNameActive;
            set => SetProperty(value, ref _columnNameActive, "ColumnNameActive");
        }

        [Display(Name = "StepViewerInfo_ActiveColor", GroupName = "_General_Appearance", Description = "StepViewerInfo_ActiveColor_Description", Order = 17, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string ActiveColor
        {
            get => _activeColor;
            set => SetProperty(value, ref _activeColor, "ActiveColor");
        }

        [Display(Name = "WebViewInfo_FullPower", GroupName = "_General_Advanced", Description = "WebViewInfo_FullPower_Description", Order = 9, ResourceType = typeof(Resources))]
        [Category("Log")]
        [CopyableStyle]
        public bool FullPower
        {
            get => _fullPower;
            set => SetProperty(value, ref _fullPower, "FullPower");
        }

        protected override object CloneOverride()
        {
            // Returns a bare instance; CloneProperties then fills it, so each new setting must be
            // copied there too, or clones get the constructor defaults.
            return new StepViewerInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<StepViewerInfo>(c =>
            {
                // The resource is cloned rather than shared, so editing the copy's resource leaves
                // the original untouched; a null resource stays null.
                c.Resource = Resource?.Clone() as ResourceInfo;
                c.Interactive = Interactive;
                c.FullPower = FullPower;
                c.ActiveColor = ActiveColor;
                c.Source = Source;
                c.ColumnNameName = ColumnNameName;
                c.ColumnNameGroup = ColumnNameGroup;
                c.ColumnNameVisible = ColumnNameVisible;
                c.ColumnNameActive = ColumnNameActive;
            }));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Appends this control's entries after the base list; the names come from nameof, so
            // renaming a property keeps them in step.
            var properties = base.GetPropertiesForGrid(isDragging);

            properties.Add(nameof(Resource));
            properties.Add(nameof(Source));
            properties.Add(nameof(ColumnNameName));
            properties.Add(nameof(ColumnNameGroup));
            properties.Add(nameof(ColumnNameVisible));
            properties.Add(nameof(ColumnNameActive));
            properties.Add(nameof(Interactive));
            properties.Add(nameof(FullPower));
            properties.Add(nameof(Title));
            properties.Add(nameof(Subtitle));
            properties.Add(nameof(ShadowDepth));
            properties.Add(nameof(Background));
            properties.Add(nameof(ActiveColor));
            properties.Add(nameof(Padding));

            return properties;
        }

        public override bool IsResourceElementUsed(ResourceInfo resource)
        {
            // Only the model resource is checked against the given resource; the parts-list
            // binding is not part of this test.
            return BindingHelper.ContainsResource(Resource, resource, ResourceInfoTypes.All, this, true);
        }

        public override void ToXaml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixStepViewer");
            // The base attributes must follow WriteStartElement directly, because XmlTextWriter
            // can only add attributes to the element it has just opened.
            base.ToXaml(writer);

            Resource?.ToXml(writer);
            // Written as explicit True or False, so a viewer set to non-interactive still emits
            // the attribute.
            writer.WriteAttributeString("Interactive", Interactive ? "True" : "False");
            // Only the true state is written, so false leaves the attribute out of the XAML.
            if (FullPower)
                writer.WriteAttributeString("FullPower", "True");

            if (!ActiveColor.IsNullOrEmpty())
                writer.WriteAttributeString("ActiveColor", ActiveColor);

            WritePartsListAttributes(writer);

            WriteEndElement(writer);
        }

        private void WritePartsListAttributes(System.Xml.XmlTextWriter writer)
        {
            // A Source that does not parse as a binding gives null, and then no parts-list
            // attribute is written at all, including the column names.
            var sourceBinding = DesignerBinding.Parse(Source, false);
            if (sourceBinding == null)
                return;

            var packageInfo = ObjectContext.Get<PackageInfo>();
            // Returns when there is no package in the object context, or when the bound element is
            // not a list element; the null-conditional makes a missing package fall into the same
            // case.
            if (packageInfo?.Data.Elements[sourceBinding.ElementName] is not ListElementInfo sourceElement)
                return;
            if (sourceElement.Columns == null || sourceElement.Columns.Count == 0)
                return;

            // The attribute is a Binding markup expression naming only the bound element, not the
            // original Source text.
            writer.WriteAttributeString("Source", "{{Binding {0}}}".ReplaceWith(sourceBinding.ElementName));
            // Attribute names are taken from the property names through nameof, so renaming a
            // property also renames the XAML attribute.
            WriteColumnAttribute(writer, nameof(ColumnNameName), ColumnNameName);
            WriteColumnAttribute(writer, nameof(ColumnNameGroup), ColumnNameGroup);
            WriteColumnAttribute(writer, nameof(ColumnNameVisible), ColumnNameVisible);
            WriteColumnAttribute(writer, nameof(ColumnNameActive), ColumnNameActive);
        }

        private static void WriteColumnAttribute(System.Xml.XmlTextWriter writer, string attributeName, string columnName)
        {
            // Null and empty column names are skipped, so only the columns the user set appear in
            // the output.
            if (!columnName.IsNullOrEmpty())
                writer.WriteAttributeString(attributeName, columnName);
        }
    }
}
