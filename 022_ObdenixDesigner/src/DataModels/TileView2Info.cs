/*
 * Designer model of a tile view: a collection control that repeats a template for the items of a
 * list data element, laid out in a vertical UniversalWrapPanel with column and row gaps. Besides
 * the template and rule-based templates it holds drag-and-drop settings, where the DragAndDropMode
 * setter keeps GroupKey in step, and scrolling options. The constructor names a new instance
 * uniquely among the current screen's controls, a step clones skip by passing defaultName false.
 * Reference queries and renames go through BindingHelper and the templates, and ToXaml always
 * writes an ObdenixItemsControl element, adding items source, panel and templates only when Source
 * resolves to a list with columns.
 */
using Obdenix.Common.Helpers;
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Tile View")]
    [LocalizedDisplayName("MainWindow_TileView")]
    [DisplayIcon("pb_control_tile_view")]
    [AssociatedMock(typeof(TileView2Mock))]
    [AssociatedVisual(typeof(TileView2Item))]
    [AssociatedEvent("ElementDropped", typeof(ElementDroppedEventArgsMock))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [PbControlEditor(typeof(TileViewInfoEditor), typeof(MultipleTileViewInfoEditor))]
    internal class TileView2Info : ControlInfo
    {
        private TemplateInfo _template;
        private string _source;
        private RuleBasedTemplateInfoCollection _ruleBasedTemplates;
        private DragAndDropMode _dragAndDropMode;
        private string _groupKey;
        private bool _scrollable;
        private bool _canContentScroll;
        private double _columnGap;
        private double _rowGap;

        [Display(Name = "_General_Template", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TemplateDesignerPropertyEditor), typeof(TemplateDesignerPropertyEditor))]
        public TemplateInfo Template
        {
            get
            {
                return _template;
            }
            set
            {
                // No PropertyChanged handler is attached, so, unlike TileInfo, the template's
                // background is not linked to the view's.
                SetProperty(value, ref _template, nameof(Template), true);
            }
        }

        [Display(Name = "_General_DataSource", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [DefaultDialog]
        [Editor(typeof(ItemsSourceParametersPropertyEditor), typeof(ItemsSourceParametersPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlListValuePropertyEditor))]
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                // A null value is stored as an empty string.
                SetProperty(value ?? string.Empty, ref _source);
            }
        }

        [Display(Name = "_General_TemplateSelector", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(RuleBasedTemplatePropertyEditor), typeof(RuleBasedTemplatePropertyEditor))]
        public RuleBasedTemplateInfoCollection RuleBasedTemplates
        {
            get
            {
                return _ruleBasedTemplates;
            }
            set
            {
                SetProperty(value, ref _ruleBasedTemplates, nameof(RuleBasedTemplates), true);

            }
        }

        [Display(Name = "_General_DragAndDrop", GroupName="_General_Layout", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<DragAndDropMode>))]
        [CopyableStyle]

        public DragAndDropMode DragAndDropMode
        {
            get
            {
                return _dragAndDropMode;
            }
            set
            {
                // The field is set first so the GroupKey checks below read the new mode.
                _dragAndDropMode = value;

                // CloneFromHere gets a group key: an empty one becomes "1", while any other mode
                // clears a non-empty key, including one typed by the user. Switching from
                // CloneFromHere with key "A" to None leaves GroupKey empty.
                if (_dragAndDropMode == DragAndDropMode.CloneFromHere && GroupKey.IsNullOrEmpty())
                {
                    GroupKey = "1";
                }
                else if (_dragAndDropMode != DragAndDropMode.CloneFromHere && GroupKey.IsNotNullOrEmpty())
                {
                    GroupKey = string.Empty;
                }

                // The field already holds the value at this point, so the notification is also
                // raised explicitly, whatever SetProperty decides about the field.
                SetProperty(value, ref _dragAndDropMode);
                this.RaisePropertyChanged(nameof(DragAndDropMode));
            }
        }

        [Display(Name = "_General_GroupKey", GroupName = "_General_Layout", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]

        public string GroupKey
        {
            get
            {
                return _groupKey;
            }
            set
            {
                // Setting GroupKey directly leaves DragAndDropMode as it is; only the mode setter
                // couples the two.
                SetProperty(value, ref _groupKey);
            }
        }

        [Display(Name = "_General_Scrollable", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [CopyableStyle]
        public bool Scrollable
        {
            get
            {
                return _scrollable;
            }
            set
            {
                // ToXaml writes the scrolling attributes only when this is true; CanContentScroll
                // has no effect on the output otherwise.
                SetProperty(value, ref _scrollable);
            }
        }

        [Display(Name = "_General_CanContentScroll", GroupName = "_General_Layout", Order = 6, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [CopyableStyle]

        public bool CanContentScroll
        {
            get
            {
                return _canContentScroll;
            }
            set
            {
                SetProperty(value, ref _canContentScroll);
            }
        }

        [Display(Name = "TileView2Info_ColumnGap", GroupName = "_General_Layout", Order = 7, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [CopyableStyle]
        public double ColumnGap
        {
            get
            {
                return _columnGap;
            }
            set
            {
                SetProperty(value, ref _columnGap);
            }
        }

        [Display(Name = "TileView2Info_RowGap", GroupName = "_General_Layout", Order = 8, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [CopyableStyle]
        public double RowGap
        {
            get
            {
                return _rowGap;
            }
            set
            {
                SetProperty(value, ref _rowGap);
            }
        }

        public TileView2Info(bool defaultName = true)
        {
            // Any exception while generating the name is swallowed, leaving Name as it was.
            try
            {
                // The non-short-circuit & evaluates both operands, and both must hold. The new
                // name is made unique against the names of the controls on the current screen,
                // starting from TileCollection1.
                if (ObdenixProject.Package != null & defaultName)
                {
                this.Name = NameHelper.CreateUniqueName("TileCollection1",
                        ObdenixProject.Package.Screens[MainWindow.Current.ViewModel.CurrentScreenIndex].Controls.Select(n => n.Name).ToArray(),0);
                }
            }
             catch { }

                Width = 800;
            Height = 600;

            ColumnGap = 0;
            RowGap = 0;
            Margin = new ThicknessInfo(5, 5);
            Template = new TemplateInfo();
            RuleBasedTemplates = new RuleBasedTemplateInfoCollection();

            // With mode None and GroupKey still null, the mode setter leaves GroupKey alone, so it
            // is set to an empty string explicitly next.
            DragAndDropMode = DragAndDropMode.None;
            GroupKey = String.Empty;

            // The theme's tile view background is only an initial color; it is not tied to the
            // template.
            Background = PackageThemeService.TileView.BackgroundColor;

            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            // Passing false skips the unique-name generation in the constructor.
            return new TileView2Info(defaultName: false);
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<TileView2Info>(c =>
            {
                // Template and RuleBasedTemplates receive Clone() results cast with as; a null
                // source, or a Clone() result of another type, leaves the copy's property null.
                c.Template = Template?.Clone() as TemplateInfo;
                c.Source = Source;
                c.ColumnGap = ColumnGap;
                c.RowGap = RowGap;
                c.RuleBasedTemplates = (RuleBasedTemplates?.Clone()) as RuleBasedTemplateInfoCollection;
                // DragAndDropMode is set before GroupKey, so the key copied next overwrites
                // whatever the mode setter chose.
                c.DragAndDropMode = DragAndDropMode;
                c.GroupKey = GroupKey;
                c.Scrollable = Scrollable;
                c.CanContentScroll = CanContentScroll;
            }));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // ElementDroppedEvent pairs with the ElementDropped event declared in the class
            // attributes.
            var properties = base.GetPropertiesForGrid(isDragging);
            properties.Add("Template");

            properties.Add("Source");
            properties.Add("RuleBasedTemplates");

            properties.Add("DragAndDropMode");
            properties.Add("GroupKey");

            properties.Add("Title");
            properties.Add("Subtitle");
            properties.Add("ShadowDepth");

            properties.Add("Background");

            properties.Add("Scrollable");
            properties.Add("CanContentScroll");

            properties.Add("ColumnGap");
            properties.Add("RowGap");

            properties.Add("ElementDroppedEvent");

            return properties;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Source is checked first as a binding string, then the bindings inside Template and
            // the rule-based templates.
            if (BindingHelper.ContainsElementName(Source, element?.Name, this))
            {
                return true;
            }

            return BindingHelper.ContainsElementName(element, this, (LiveTileInfoCollection)null, Template, RuleBasedTemplates);
        }

        public override bool IsResourceElementUsed(ResourceInfo resource)
        {
            return BindingHelper.ContainsResource(resource, this, (LiveTileInfoCollection)null, Template, RuleBasedTemplates);
        }

        public override IList<string> GetDataElementReferences()
        {
            // The list is built from the main template and the rule-based templates only.
            return BindingHelper.GetDataElementReferences((LiveTileInfoCollection)null, Template, RuleBasedTemplates);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Source is renamed by property name on this object, then every binding inside the
            // templates.
            BindingHelper.UpdateElementName(nameof(Source), oldName, newName, this);
            BindingHelper.UpdateElementName(oldName, newName, (LiveTileInfoCollection)null, Template, RuleBasedTemplates);
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // Base properties, then the main template, then each rule-based template; null entries
            // and entries without a template are skipped.
            if (base.IsStyleElementUsed(style) || (Template?.IsStyleElementUsed(style) ?? false))
            {
                return true;
            }

            if (RuleBasedTemplates != null)
            {
                foreach (var o in RuleBasedTemplates)
                {
                    if (o?.Template?.IsStyleElementUsed(style) ?? false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void UpdateStyleReferences(string oldName, string newName)
        {
            base.UpdateStyleReferences(oldName, newName);

            Template?.UpdateStyleReferences(oldName, newName);

            if (RuleBasedTemplates != null)
            {
                foreach (var o in RuleBasedTemplates)
                {
                    o?.Template?.UpdateStyleReferences(oldName, newName);
                }
            }
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            // The same prefix names the element and, with a suffix, each property element such as
            // .ItemsPanel, .Resources and .ItemsSource.
            var xmlns = "controls:ObdenixItemsControl";

            // Unlike TileInfo, the element is written even if Source does not resolve to a list.
            writer.WriteStartElement(xmlns);
            ToXaml(writer, true, true);

            if (Padding != null)
            {
                Padding.ToShadowFrameAttributesXaml(writer);
            }
            ToXamlSpecialShadowFrameBackground(writer);

            // Both attributes are written together when either condition holds, so mode None with
            // key "2" still writes DragAndDropMode="None" and GroupKey="2".
            if (DragAndDropMode != DragAndDropMode.None ||
                string.IsNullOrEmpty(GroupKey) == false)
            {
                writer.WriteAttributeString("DragAndDropMode", DragAndDropMode.ToString());
                writer.WriteAttributeString("GroupKey", GroupKey);
            }

            // CanContentScroll is written with bool.ToString(), giving True or False, and only
            // when Scrollable is set.
            if (Scrollable)
            {
                writer.WriteAttributeString("VerticalScrollBarVisibility", "Auto");
                writer.WriteAttributeString("CanContentScroll", CanContentScroll.ToString());
            }

            var binder = new ScriptBinder();
            ToXaml(writer, binder);

            // These locals carry state out of the list branch: whether the items source goes into
            // a property element, the query parameters for it, and whether conditional formatting
            // has been written.
            var needs_querylistitemswrapper = false;
            Dictionary<string, object> parameters = null;

            var package = ObjectContext.Get<PackageInfo>();
            var sourceBinding = DesignerBinding.Parse(Source, false);
            var conditional_formatting_written = false;

            // Attributes must be written while this start tag is still open; once a child element
            // such as ItemsPanel starts, XmlTextWriter no longer accepts attributes for it. So
            // ItemsSource and conditional formatting come before the panel, and the query wrapper,
            // a property element, comes last.
            if (sourceBinding != null)
            {
                if (package.Data.Elements[sourceBinding.ElementName] is ListElementInfo list)
                {
                    if (list.Columns != null && list.Columns.Count > 0)
                    {
                        // TemplateDesignerCreate is read from the context, defaulting to false;
                        // TileInfo.ToXaml and this method set it to true while writing templates.
                        // Under it, any QueryListElementInfo source uses the wrapper even without
                        // parameters.
                        var needs_special_card_query_behavior = ObjectContext.Get(ObjectContextID.TemplateDesignerCreate, false);

                        // Queries with parameters, and query lists under that flag, get their
                        // items from the property element written at the end; every other list
                        // binds ItemsSource to the element name here.
                        if (XamlHelper.IsQueryAndHasParameters(sourceBinding, out parameters) || (needs_special_card_query_behavior && list is QueryListElementInfo))
                        {
                            needs_querylistitemswrapper = true;
                        }
                        else
                        {
                            writer.WriteAttributeString("ItemsSource", "{{Binding {0}}}".ReplaceWith(sourceBinding.ElementName));
                        }

                        // Written before the ItemsPanel child opens, and flagged so the fallback
                        // after the branch does not write it twice.
                        WriteConditionalFormattingAttribute(writer);
                        conditional_formatting_written = true;

                        writer.WriteStartElement($"{xmlns}.ItemsPanel");
                        writer.WriteStartElement("ItemsPanelTemplate");
                        writer.WriteStartElement("controls:UniversalWrapPanel");
                        writer.WriteAttributeString("Orientation", "Vertical");

                        // The gaps are written using the invariant culture, so a value of
                        // 2.5 always appears as "2.5" whatever the locale.
                        writer.WriteAttributeString("ColumnGap", ColumnGap.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("RowGap", RowGap.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndElement();

                        // With no rule-based templates a single ItemTemplate is written; otherwise
                        // keyed resources and a template selector are used.
                        if (RuleBasedTemplates == null || RuleBasedTemplates.Count == 0)
                        {
                            writer.WriteStartElement($"{xmlns}.ItemTemplate");
                            writer.WriteStartElement("DataTemplate");

                            if (Template != null)
                            {
                                // The package is placed into the context along with the create
                                // flag, only in this single-template case.
                                using (ObjectContext.BeginScope(false))
                                {
                                    ObjectContext.Set(ObjectContextID.TemplateDesignerCreate, true);
                                    ObjectContext.Set(ObdenixProject.Package);
                                    Template.ToXaml(writer, false, false);
                                }
                            }
                            else
                            {
                                // if no template chosen, create default
                                writer.WriteStartElement("StackPanel");

                                // One TextBlock per list column, bound to the column name; a list
                                // with columns Name and Price yields two TextBlocks in a
                                // StackPanel.
                                foreach (var column in list.Columns)
                                {
                                    writer.WriteStartElement("TextBlock");
                                    writer.WriteAttributeString("Text", "{{Binding {0}}}".ReplaceWith(column.Name));
                                    writer.WriteEndElement();
                                }

                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement(); // DataTemplate
                            writer.WriteEndElement(); // ItemTemplate
                        }
                        else
                        {
                            // The main template is keyed Default, then each rule entry that has a
                            // template gets Template1, Template2 and so on; unlike TileInfo, only
                            // TemplateDesignerCreate is set.
                            writer.WriteStartElement($"{xmlns}.Resources");

                            if (Template != null)
                            {
                                writer.WriteStartElement("DataTemplate");
                                writer.WriteAttributeString("x:Key", "Default");
                                using (ObjectContext.BeginScope(false))
                                {
                                    ObjectContext.Set(ObjectContextID.TemplateDesignerCreate, true);
                                    Template.ToXaml(writer, false, false);
                                }
                                writer.WriteEndElement();
                            }

                            var definition = new System.Text.StringBuilder();
                            var index = 1;
                            // The index advances only for entries with a template, giving a
                            // Definition such as Template1#rules1|Template2#rules2 once the
                            // trailing separator is trimmed.
                            foreach (var info in RuleBasedTemplates)
                            {
                                if (info.Template != null)
                                {
                                    var key = $"Template{index++}";
                                    writer.WriteStartElement("DataTemplate");
                                    writer.WriteAttributeString("x:Key", key);
                                    using (ObjectContext.BeginScope(false))
                                    {
                                        ObjectContext.Set(ObjectContextID.TemplateDesignerCreate, true);
                                        info.Template.ToXaml(writer, false, false);
                                    }
                                    writer.WriteEndElement();
                                    definition.Append(key).Append("#").Append(info.Rules).Append("|");
                                }
                            }
                            writer.WriteEndElement(); // Resources

                            writer.WriteStartElement($"{xmlns}.ItemTemplateSelector");

                            writer.WriteStartElement("controls:ObdenixTemplateSelector");
                            writer.WriteAttributeString("Definition", definition.ToString().TrimEnd('|'));
                            writer.WriteEndElement();

                            writer.WriteEndElement(); // ItemTemplateSelector
                        }
                    }
                }
            }

            // Reached unwritten when Source does not parse, is not a list, or the list has no
            // columns; no child has been written then, so the attribute still belongs to this
            // element.
            if (!conditional_formatting_written)
            {
                WriteConditionalFormattingAttribute(writer);
            }

            if (needs_querylistitemswrapper)
            {
                // Written after every other child, as a property element that supplies ItemsSource
                // from the query and its parameters.
                XamlHelper.WriteBindingForQueryListWithParameters(writer, $"{xmlns}.ItemsSource", sourceBinding, parameters);
            }

            writer.WriteEndElement();
        }
    }
}
