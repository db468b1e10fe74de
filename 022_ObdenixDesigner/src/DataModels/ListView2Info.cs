/*
 * Designer model for a list control that repeats a template for each row of a list data element
 * and writes itself as a controls:ObdenixItemsControl in XAML. The constructor sets layout
 * defaults and, when a package is loaded, gives the control a unique name among the current
 * screen's controls. The DragAndDropMode setter keeps GroupKey in step with the mode. The data
 * reference methods look both at the Source binding and inside the main and rule-based templates,
 * so finding, listing and renaming data elements cover the item layouts too. ToXaml writes the
 * items panel, the item template or template selector, and the items binding only when Source
 * parses to a list data element that has columns.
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
using System.Text;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("List View"), LocalizedDisplayName("MainWindow_ListView")]
    [DisplayIcon("pb_control_list_view")]
    [AssociatedMock(typeof(ListView2Mock))]
    [AssociatedVisual(typeof(ListView2Item))]
    [AssociatedEvent("ElementDropped", typeof(ElementDroppedEventArgsMock))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [PbControlEditor(typeof(Obdenix.Designer.Controls.ListViewInfoEditor), typeof(Obdenix.Designer.Controls.MultipleListViewInfoEditor))]
    class ListView2Info : ControlInfo
    {
        /// <summary>
        /// Clones pass false so that copying does not build a new default name.
        /// </summary>
        public ListView2Info(bool defaultName = true) : base()
        {
			// Any exception while building the unique name is swallowed, and construction goes on
			// with whatever name the base class gave.
			try
			{
				if (ObdenixProject.Package != null & defaultName)
				{
					// The candidate is checked against the names of every control on the screen at
					// the current index.
					Name = NameHelper.CreateUniqueName("StyledList1", MainWindow.Current.ViewModel.Package.Screens[MainWindow.Current.ViewModel.CurrentScreenIndex].Controls.Select(n => n.Name).ToArray(), 0);
				}
			}
			catch { }
			Width = 300;
            Height = 600;
            Margin = new ThicknessInfo(10, 10);
            Template = new TemplateInfo();
            CellGap = 0;
            Orientation = ListViewInfoOrientations.Vertical;
            RuleBasedTemplates = new RuleBasedTemplateInfoCollection();
            DragAndDropMode = DragAndDropMode.None;
            // GroupKey starts as an empty string, so later string checks on it see text rather
            // than null.
            GroupKey = string.Empty;
            this.Background = PackageThemeService.TileView.BackgroundColor;
            SetUnchanged();
        }

        #region Properties

        [Display(Name = "_General_Template", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources)), Category("Gen")]
        [Editor(typeof(TemplateDesignerPropertyEditor), typeof(TemplateDesignerPropertyEditor))]
        public TemplateInfo Template
        {
            get { return _template; }
            set
            {
                SetProperty(value, ref this._template, "Template", true);
            }
        }
        
        [Display(Name = "_General_DataSource", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources)), Category("Gen")]
        [DefaultDialog]
        [Editor(typeof(ItemsSourceParametersPropertyEditor), typeof(ItemsSourceParametersPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlListValuePropertyEditor))]
        public string Source
        {
            get { return this._source; }
            set
            {
                // A null assignment is stored as an empty string, so Source is never null once it
                // has been set.
                SetProperty(value ?? string.Empty, ref this._source);
            }
        }

        [Display(Name = "_General_Orientation", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources)), Category("Gen")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<ListViewInfoOrientations>))]
        [CopyableStyle]
        public ListViewInfoOrientations Orientation
        {
            get { return this._orientation; }
            set
            {
                SetProperty(value, ref this._orientation);
            }
        }

        [Display(Name = "_General_TemplateSelector", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources)), Category("Gen")]
        [Editor(typeof(RuleBasedTemplatePropertyEditor), typeof(RuleBasedTemplatePropertyEditor))]
        public RuleBasedTemplateInfoCollection RuleBasedTemplates
        {
            get { return _ruleBasedTemplates; }
            set
            {
                SetProperty(value, ref _ruleBasedTemplates, "RuleBasedTemplates", true);
            }
        }
        
        [Display(Name = "_General_DragAndDrop", GroupName = "_General_Layout", Order = 4, ResourceType = typeof(Resources)), Category("Gen")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<DragAndDropMode>))]
        public DragAndDropMode DragAndDropMode
        {
            get { return this._dragAndDropMode; }
            set
            {
                // The field is assigned first and GroupKey is adjusted next. Switching to Groups
                // with an empty key sets the key to "1". Switching from Groups with key "A" to any
                // other mode clears the key to "".
                this._dragAndDropMode = value;
                if (_dragAndDropMode == DragAndDropMode.Groups)
                {
                    if (GroupKey.IsNullOrEmpty())
                    {
                        GroupKey = "1";
                    }
                }
                else if (_dragAndDropMode != DragAndDropMode.Groups)
                {
                    if (!GroupKey.IsNullOrEmpty())
                    {
                        GroupKey = string.Empty;
                    }
                }
                // When SetProperty runs, the field already holds the new value. The explicit
                // RaisePropertyChanged after it still sends a change notification for this
                // property.
                SetProperty(value, ref this._dragAndDropMode);
                RaisePropertyChanged("DragAndDropMode");
            }
        }

        [Display(Name = "_General_GroupKey", GroupName = "_General_Layout", Order = 4, ResourceType = typeof(Resources)), Category("Gen")]
        public string GroupKey
        {
            get { return this._groupKey; }
            set
            {
                SetProperty(value, ref this._groupKey);
            }
        }

        [Display(Name = "_General_Scrollable", GroupName = "_General_Layout", Order = 4, ResourceType = typeof(Resources)), Category("Lay")]
        [CopyableStyle]
        public bool Scrollable
        {
            get { return this._scrollable; }
            set
            {
                SetProperty(value, ref this._scrollable);
            }
        }

        [Display(Name = "_General_CanContentScroll", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources)), Category("Lay")]
        [CopyableStyle]
        public bool CanContentScroll
        {
            get { return this._canContentScroll; }
            set
            {
                SetProperty(value, ref this._canContentScroll);
            }
        }

        [Display(Name = "ListView2Info_CellGap", GroupName = "_General_Layout", Order = 8, ResourceType = typeof(Resources)), Category("Lay")]
        [CopyableStyle]
        public double CellGap
        {
            get { return this._cellGap; }
            set { SetProperty(value, ref this._cellGap); }
        }

        #endregion

        TemplateInfo _template;
        string _source;
        ListViewInfoOrientations _orientation;
        RuleBasedTemplateInfoCollection _ruleBasedTemplates;
        DragAndDropMode _dragAndDropMode;
        string _groupKey;
        bool _scrollable;
        bool _canContentScroll;
        private double _cellGap;

        protected override object CloneOverride()
        {
            // Passing false skips the unique-name lookup. CloneProperties then copies every value.
            return new ListView2Info(false);
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ListView2Info>(cv =>
            {
                // Both templates are deep-cloned so the copy can be edited on its own. A null
                // template stays null.
                cv.Template = this.Template?.Clone() as TemplateInfo;
                cv.Source = this.Source;
                cv.Orientation = this.Orientation;
                cv.RuleBasedTemplates = this.RuleBasedTemplates?.Clone() as RuleBasedTemplateInfoCollection;
                // Mode is assigned before GroupKey, so any key the DragAndDropMode setter picks
                // for the copy is then overwritten by this instance's key.
                cv.DragAndDropMode = this.DragAndDropMode;
                cv.GroupKey = this.GroupKey;
                cv.Scrollable = this.Scrollable;
                cv.CanContentScroll = this.CanContentScroll;
                cv.CellGap = this.CellGap;
            }));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // These names are appended after the base list.
            IList resultList = base.GetPropertiesForGrid(isDragging);

            resultList.Add("Template");
            resultList.Add("Source");
            resultList.Add("Orientation");
            resultList.Add("RuleBasedTemplates");
            resultList.Add("DragAndDropMode");
            resultList.Add("GroupKey");
            resultList.Add("Title");
            resultList.Add("Subtitle");
            resultList.Add("ShadowDepth");
            resultList.Add("Background");
            resultList.Add("Scrollable");
            resultList.Add("CanContentScroll");
            resultList.Add("CellGap");
            resultList.Add("ElementDroppedEvent");

            return resultList;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // The Source binding is checked first. If it doesn't reference the element, the main
            // and rule-based templates are searched.
            if (BindingHelper.ContainsElementName(Source, element?.Name, this, true))
            {
                return true;
            }

            return BindingHelper.ContainsElementName(element, this, null, Template, RuleBasedTemplates);
        }

        public override bool IsResourceElementUsed(ResourceInfo resource)
        {
            return BindingHelper.ContainsResource(resource, this, null, Template, RuleBasedTemplates);
        }

        public override System.Collections.Generic.IList<string> GetDataElementReferences()
        {
            // References from the templates are added only if the Source list lacks them, so a
            // name used in both places appears once.
            var list = BindingHelper.GetDataElementReferences(Source, this, true);

            foreach (var e in BindingHelper.GetDataElementReferences(null, Template, RuleBasedTemplates))
            {
                if (!list.Contains(e))
                {
                    list.Add(e);
                }
            }

            return list;
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Renaming touches the Source binding (by property name) and every binding inside the
            // main and rule-based templates.
            BindingHelper.UpdateElementName(nameof(Source), oldName, newName, this, true);
            BindingHelper.UpdateElementName(oldName, newName, null, Template, RuleBasedTemplates);
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            // A null Controls collection counts as zero controls, so it also gives the warning.
            if ((Template.Controls?.Count ?? 0) == 0)
            {
                messages.AddWarning("No template defined for List View control.");
            }
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            string controlType = "controls:ObdenixItemsControl";

            writer.WriteStartElement(controlType);

            // Common control attributes must be written while the element is still open for
            // attributes. Any attribute written after a child element such as ItemsPanel would
            // fail.
            ToXaml(writer, true, true);

            if (Padding != null)
            {
                Padding.ToShadowFrameAttributesXaml(writer);
            }

            ToXamlSpecialShadowFrameBackground(writer);

            // Nothing about drag and drop is written in None mode, and GroupKey is written only
            // for Groups with a key that isn't blank.
            if (DragAndDropMode != DragAndDropMode.None)
            {
                writer.WriteAttributeString(nameof(DragAndDropMode), DragAndDropMode.ToString());

                if (DragAndDropMode == DragAndDropMode.Groups && !string.IsNullOrWhiteSpace(GroupKey))
                {
                    writer.WriteAttributeString(nameof(GroupKey), GroupKey);
                }
            }

            // The scroll bar axis follows Orientation. CanContentScroll is written only when it is
            // true and the list is scrollable.
            if (Scrollable)
            {
                if (Orientation == ListViewInfoOrientations.Vertical)
                {
                    writer.WriteAttributeString("VerticalScrollBarVisibility", "Auto");
                }
                else // Horizontal
                {
                    writer.WriteAttributeString("HorizontalScrollBarVisibility", "Auto");
                }

                if (CanContentScroll)
                {
                    writer.WriteAttributeString("CanContentScroll", this.CanContentScroll.ToString());
                }
            }

            ScriptBinder scriptBinder = new ScriptBinder();
            base.ToXaml(writer, scriptBinder);

            bool isQueryWithParameters = false;
            Dictionary<string, object> values = null;

            //Check if source is data element.
            var package = ObjectContext.Get<PackageInfo>();
            // If Source does not parse as a binding, the whole items section below is skipped and
            // only the conditional formatting at the end is written.
            var databinding = DesignerBinding.Parse(Source, false);
            bool packWasWriteByItemsPanelTemplate = false;

            if (databinding != null)
            {
                // A missing element, or one that isn't a list element, gives null here. A list
                // with no columns is skipped just the same.
                var dataelement = package.Data.Elements[databinding.ElementName] as ListElementInfo;

                if (dataelement != null && dataelement.Columns != null && dataelement.Columns.Count > 0)
                {
                    bool isTemplateDesigner = ObjectContext.Get(ObjectContextID.TemplateDesignerCreate, false);

                    // A query with parameters, or any query list element while a template designer
                    // is being created, gets its ItemsSource later as a child element. Any other
                    // list gets ItemsSource as an attribute now.
                    if (XamlHelper.IsQueryAndHasParameters(databinding, out values) || (isTemplateDesigner && dataelement is QueryListElementInfo))
                    {
                        isQueryWithParameters = true;
                    }
                    else
                    {
                        //I add itemscontrol.ItemsSource="{Binding xxxxx}" because groups do not work on WinUI with legacy markup
                        writer.WriteAttributeString("ItemsSource", "{{Binding {0}}}".ReplaceWith(databinding.ElementName));
                    }

                    // This is the last attribute written on the control in this branch. The flag
                    // set just after it stops the fallback at the end from writing it a second
                    // time once child elements exist.
                    WriteConditionalFormattingAttribute(writer);

                    packWasWriteByItemsPanelTemplate = true;

                    writer.WriteStartElement(controlType + ".ItemsPanel");

                    writer.WriteStartElement("ItemsPanelTemplate");

                    writer.WriteStartElement("controls:UniversalStackPanel");

                    if (Orientation == ListViewInfoOrientations.Horizontal)
                    {
                        writer.WriteAttributeString("Orientation", "Horizontal");
                    }
                    else
                    {
                        writer.WriteAttributeString("Orientation", "Vertical");
                    }

                    if(this.Background != null)
                    {
                        writer.WriteAttributeString("Background", this.Background);
                    }
                    // Invariant culture keeps the decimal point stable, so a gap of 2.5 is written
                    // as "2.5" whatever the machine's locale.
                    writer.WriteAttributeString("CellGap", CellGap.ToString(System.Globalization.CultureInfo.InvariantCulture));

                    writer.WriteEndElement(); //UniversalStackPanel
                    writer.WriteEndElement(); //ItemsPanelTemplate
                    writer.WriteEndElement(); //ItemsPanel

                    // With no rule-based templates, one ItemTemplate is written. Otherwise the
                    // templates go into Resources and a selector chooses among them.
                    if (this.RuleBasedTemplates == null || this.RuleBasedTemplates.Count == 0)
                    {
                        writer.WriteStartElement(controlType + ".ItemTemplate");
                        writer.WriteStartElement("DataTemplate");

                        if (Template != null)
                        {
                            // In this branch the package is set explicitly in the new scope,
                            // together with the template-designer flag, before the template writes
                            // its own XAML.
                            using (ObjectContext.BeginScope(false))
                            {
                                ObjectContext.Set(package);
                                ObjectContext.Set(ObjectContextID.TemplateDesignerCreate, true);
                                Template.ToXaml(writer, false, false);
                            }
                        }
                        else
                        {
                            // This fallback runs only when Template is null. It lists one
                            // TextBlock per column, each bound to that column's name.
                            writer.WriteStartElement("StackPanel");

                            foreach (var column in dataelement.Columns)
                            {
                                writer.WriteStartElement("TextBlock");
                                writer.WriteAttributeString("Text", "{{Binding {0}}}".ReplaceWith(column.Name));
                                writer.WriteEndElement();
                            }

                            // End of StackPanel
                            writer.WriteEndElement();
                        }

                        // End of DataTemplate
                        writer.WriteEndElement();
                        // End of ItemTemplate
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteStartElement(controlType + ".Resources");

                        if (Template != null)
                        {
                            // The main template, if there is one, is stored under the key
                            // "Default" next to the rule templates.
                            writer.WriteStartElement("DataTemplate");
                            writer.WriteAttributeString("x:Key", "Default");

                            using (ObjectContext.BeginScope(true))
                            {
                                ObjectContext.Set(ObjectContextID.TemplateDesignerCreate, true);
                                Template.ToXaml(writer, false, false);
                            }

                            writer.WriteEndElement();
                        }

                        var rules = new StringBuilder();
                        int rulecounter = 1;

                        // Rules with no template are skipped and don't advance the counter. For
                        // rules A (with template), B (none) and C (with template), the keys are
                        // Template1 and Template2 and the definition is "Template1#<A's
                        // rules>|Template2#<C's rules>".
                        foreach (var rb in RuleBasedTemplates)
                        {
                            if (rb.Template == null)
                            {
                                continue;
                            }

                            string key = "Template" + rulecounter++;
                            writer.WriteStartElement("DataTemplate");
                            writer.WriteAttributeString("x:Key", key);

                            using (ObjectContext.BeginScope(true))
                            {
                                ObjectContext.Set(ObjectContextID.TemplateDesignerCreate, true);
                                rb.Template.ToXaml(writer, false, false);
                            }

                            writer.WriteEndElement(); //DataTemplate

                            rules.Append(key).Append("#").Append(rb.Rules).Append("|");
                        }

                        writer.WriteEndElement(); //controlType + ".Resources"

                        writer.WriteStartElement(controlType + ".ItemTemplateSelector");
                        writer.WriteStartElement("controls:ObdenixTemplateSelector");
                        // The trailing separator is trimmed away. If no rule has a template, the
                        // definition is an empty string.
                        writer.WriteAttributeString("Definition", rules.ToString().TrimEnd('|'));
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
            }

            // When no items panel was written, conditional formatting still goes on the control
            // here, while attributes are still allowed.
            if (!packWasWriteByItemsPanelTemplate)
            {
                WriteConditionalFormattingAttribute(writer);
            }

            // If query has parameters bind those parameters once the query has resolved to databind
            if (isQueryWithParameters)
            {
                // This runs after the panel and templates, writing the parameterised ItemsSource
                // binding under the ItemsSource property element name.
                XamlHelper.WriteBindingForQueryListWithParameters(writer, controlType + ".ItemsSource", databinding, values);
            }

            // This closes the ObdenixItemsControl element opened at the start.
            writer.WriteEndElement();
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // Only the controls of the main Template are checked here; the rule-based templates
            // and the base class are not.
            if (Template?.Controls == null)
            {
                return false;
            }

            foreach (var control in Template.Controls)
            {
                if (control.IsStyleElementUsed(style))
                {
                    return true;
                }
            }

            return false;
        }

        public override void UpdateStyleReferences(string oldName, string newName)
        {
            // The base class updates its own references first, then each control in the main
            // template is updated.
            base.UpdateStyleReferences(oldName, newName);

            if (Template?.Controls == null)
            {
                return;
            }

            foreach (var control in Template.Controls)
            {
                control.UpdateStyleReferences(oldName, newName);
            }
        }
    }
}
