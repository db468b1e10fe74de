/*
 * Designer model of a tile control that shows a list data element through a template, with
 * optional rule-based templates. The tile's Background is kept in step with its Template's
 * Background in both directions: the Background setter pushes the value into the template, and a
 * PropertyChanged subscription on the current template pulls template changes back. Queries and
 * renames of data, resource and style references go to BindingHelper or to the templates
 * themselves, covering Source, Template and every rule-based template. ToXaml writes an
 * ObdenixTile element only when Source resolves to a list that has columns.
 */
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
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
using System.Windows.Media;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Tile")]
    [LocalizedDisplayName("_General_Tile")]
    [DisplayIcon("pb_control_tile")]
    [AssociatedMock(typeof(TileMock))]
    [AssociatedVisual(typeof(TileItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [PbControlEditor(typeof(TileInfoEditor), typeof(MultipleTileInfoEditor))]
    internal class TileInfo : ControlInfo
    {
        #region Fields

        private TemplateInfo _template;
        private string _source;
        private int _sourceIndex;
        private RuleBasedTemplateInfoCollection _ruleBasedTemplates;

        #endregion

        #region App

        [Display(Name = "_General_BackgroundColor", GroupName = "_General_Appearance", Order = 15, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]

        [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor), null)]
        [ProjectColor]
        [CopyableStyle]

        public override string Background
        {
            get
            {
                // Without a template the tile reports a transparent color string, whatever the
                // base property holds.
                return Template?.Background ?? Brushes.Transparent.Color.ToString();
            }
            set
            {
                // Null becomes the transparent color string. The template is written only when its
                // value differs, which ends the round trip with OnTemplatePropertyChanged: that
                // handler sets Background from the template, and the equal value is not pushed
                // back.
                var background = value ?? Brushes.Transparent.Color.ToString();
                if (Template != null && Template.Background != background)
                {
                    Template.Background = background;
                }

                // The base property is updated as well, even when there is no template.
                base.Background = background;
            }
        }

        #endregion

        #region Gen

        [Display(Name = "_General_Template", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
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
                // The handler is detached from the outgoing template so its later background
                // changes no longer reach this tile.
                if (_template != null)
                {
                    _template.PropertyChanged -= new PropertyChangedEventHandler(OnTemplatePropertyChanged);
                }

                SetProperty(value, ref _template, nameof(Template), true);

                if (_template != null)
                {
                    _template.PropertyChanged += new PropertyChangedEventHandler(OnTemplatePropertyChanged);
                    // The tile adopts the new template's background; since the values are now
                    // equal, the Background setter only updates the base property.
                    Background = _template.Background;
                }
            }
        }

        [Display(Name = "_General_DataSource", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [DefaultDialog]
        [Editor(typeof(ItemsSourcePropertyEditor), typeof(ItemsSourcePropertyEditor))]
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

        [Display(Name = "TileInfo_DatasourceIndex", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(NonNegativeIntegerUpDownEditor), typeof(NonNegativeIntegerUpDownEditor))]
        [ConditionalFormattingProperty(typeof(ConditionNonNegativeIntegerUpDownEditor), null)]
        public int SourceIndex
        {
            get
            {
                return _sourceIndex;
            }
            set
            {
                // The setter does not validate the value; ToXaml writes it unchanged as the
                // SourceIndex attribute.
                SetProperty(value, ref _sourceIndex);
            }
        }

        [Display(Name = "_General_TemplateSelector", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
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

        #endregion

        public TileInfo()
        {
            Width = 300;
            Height = 200;

            Margin = new ThicknessInfo(10, 10);
            // The template is created before Background is assigned so that the theme color set
            // below is pushed into the template too.
            Template = new TemplateInfo();
            RuleBasedTemplates = new RuleBasedTemplateInfoCollection();

            Background = PackageThemeService.TileView.BackgroundColor;

            SetUnchanged();
        }

        private void OnTemplatePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a Background change is mirrored; the setter then finds the same value in the
            // template and does not write it back.
            if (args.PropertyName.Equals("Background"))
            {
                Background = Template.Background;
            }
        }

        protected override object CloneOverride()
        {
            return new TileInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Template and RuleBasedTemplates are assigned the same references this tile holds,
            // whereas TileView2Info assigns Clone() results. Assigning Template on the copy runs
            // its setter, which subscribes the copy to that template and copies its background.
            return base.CloneProperties(clone.As<TileInfo>(c => {
                c.Template = Template;
                c.Source = Source;
                c.SourceIndex = SourceIndex;
                c.RuleBasedTemplates = RuleBasedTemplates;
            }));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Title, Subtitle and ShadowDepth are not declared in this class but are listed for
            // this control in the grid.
            var properties = base.GetPropertiesForGrid(isDragging);
            properties.Add("Template");

            properties.Add("Source");
            properties.Add("SourceIndex");
            properties.Add("RuleBasedTemplates");

            properties.Add("Title");
            properties.Add("Subtitle");
            properties.Add("ShadowDepth");

            properties.Add("Background");

            return properties;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Source is checked first as a binding string; only when it does not name the element
            // are the bindings inside Template and the rule-based templates searched.
            if (BindingHelper.ContainsElementName(Source, element?.Name, this))
            {
                return true;
            }

            // The explicit null cast selects the overload taking a LiveTileInfoCollection, which
            // this control does not have.
            return BindingHelper.ContainsElementName(element, this, (LiveTileInfoCollection)null, Template, RuleBasedTemplates);
        }

        public override bool IsResourceElementUsed(ResourceInfo resource)
        {
            return BindingHelper.ContainsResource(resource, this, (LiveTileInfoCollection)null, Template, RuleBasedTemplates);
        }

        public override IList<string> GetDataElementReferences()
        {
            // Names from Source come first; template names are appended only when missing from the
            // list so far. For example, Source naming Orders and templates binding Orders and
            // Customers gives Orders, Customers.
            var result = BindingHelper.GetDataElementReferences(Source, this);

            foreach (var item in BindingHelper.GetDataElementReferences((LiveTileInfoCollection)null, Template, RuleBasedTemplates))
            {
                if (!result.Contains(item))
                {
                    result.Add(item);
                }
            }

            return result;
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
            // Checked in order: base properties, the main template, then each rule-based template;
            // the first match returns true. Null entries and entries without a template count as
            // unused.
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
            // The rename reaches the base properties, the main template and every rule-based
            // template; null entries are skipped.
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
            // Four early exits write nothing at all for this tile: no template, a Source that does
            // not parse as a binding, an element that is not a ListElementInfo, or a list without
            // columns.
            if (Template == null)
            {
                return;
            }
            var package = ObjectContext.Get<PackageInfo>();
            var sourceBinding = DesignerBinding.Parse(Source, false);
            if (sourceBinding == null)
            {
                return;
            }
            if (!(package.Data.Elements[sourceBinding.ElementName] is ListElementInfo list))
            {
                return;
            }
            if (list.Columns == null || list.Columns.Count == 0)
            {
                return;
            }

            writer.WriteStartElement("controls:ObdenixTile");
            // The second argument to the base writer is false when a title or subtitle is present
            // and true otherwise.
            if (Title.IsNotNullOrEmpty() || Subtitle.IsNotNullOrEmpty())
            {
                ToXaml(writer, false, true);
            }
            else
            {
                ToXaml(writer, true, true);
            }

            if (Padding != null)
            {
                Padding.ToShadowFrameAttributesXaml(writer);
            }

            // Only the element name from the parsed binding is written, not the whole Source
            // string.
            writer.WriteAttributeString("Source", sourceBinding.ElementName);
            writer.WriteAttributeString("SourceIndex", SourceIndex.ToString());

            WriteConditionalFormattingAttribute(writer);

            // Without rule-based templates the main template is written directly inside the tile
            // element.
            if (RuleBasedTemplates.Count == 0)
            {
                // Both context flags are set inside a scope that ends once this template is
                // written.
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set(ObjectContextID.TemplateDesignerCreate, true);
                    ObjectContext.Set(ObjectContextID.TemplateDesignerSpName, true);
                    Template.ToXaml(writer, true, false);
                }
            }
            else
            {
                // With rule-based templates every template becomes a keyed DataTemplate resource:
                // the main one as Default and each rule entry with a template as Template1,
                // Template2 and so on.
                writer.WriteStartElement("controls:ObdenixTile.Resources");
                if (Template != null)
                {
                    writer.WriteStartElement("DataTemplate");
                    writer.WriteAttributeString("x:Key", "Default");
                    using (ObjectContext.BeginScope(false))
                    {
                        ObjectContext.Set(ObjectContextID.TemplateDesignerCreate, true);
                        ObjectContext.Set(ObjectContextID.TemplateDesignerSpName, true);
                        Template.ToXaml(writer, false, true);
                    }
                    writer.WriteEndElement();
                }

                var definition = new System.Text.StringBuilder();
                var index = 1;
                // The index advances only for entries that have a template. For three rules where
                // the second has none, keys are Template1 and Template2 and the definition reads
                // Template1#rules1|Template2#rules3.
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
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSpName, true);
                            info.Template.ToXaml(writer, false, true);
                        }
                        writer.WriteEndElement();
                        definition.Append(key).Append("#").Append(info.Rules).Append("|");
                    }
                }
                writer.WriteEndElement(); //Resources

                // The selector element receives the key#rules list built above as its Definition.
                writer.WriteStartElement("ContentControl.ContentTemplateSelector");

                writer.WriteStartElement("controls:ObdenixTemplateSelector");
                // The trailing separator is trimmed; with no rule entry that has a template,
                // Definition is an empty string.
                writer.WriteAttributeString("Definition", definition.ToString().TrimEnd('|'));
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public override void ToXamlShadowFrameAttributes(XmlTextWriter writer)
        {
            using (ObjectContext.BeginScope(false))
            {
                // The parent data context binding flag is set only for the base shadow frame
                // attributes written within this scope.
                ObjectContext.Set(ObjectContextID.ToXamlParentDataContextBinding, true);
                base.ToXamlShadowFrameAttributes(writer);
            }
        }
    }
}
