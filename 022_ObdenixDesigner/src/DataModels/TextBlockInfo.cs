/*
 * Describes a text control on a designer page and writes it as a controls:ObdenixTextBlock XAML
 * element. Its properties hold the text, format, font, alignment, orientation and scroll setting,
 * several of them marked as copyable style values. The constructor sets layout and theme defaults,
 * and CloneOverride and CloneProperties rebuild a copy field by field. Text is also the place
 * where data-element references live, so the lookup, listing and rename methods all work on Text
 * through BindingHelper. ToXaml lets the base class write the shared attributes and then adds this
 * control's own, routing script-driven text through a ScriptBinder.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Windows;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Text: {Text,nq}")]
    [LocalizedDisplayName("_General_Text_1")]
    [DisplayIcon("pb_control_text")]
    [AssociatedMock(typeof(TextBlockMock))]
    [AssociatedVisual(typeof(TextBlockItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [AssociatedEvent("Tapped", typeof(RoutedEventArgsMock))]
    [PbControlEditor(typeof(TextBlockInfoEditor), typeof(MultipleTextBlockInfoEditor))]
    internal class TextBlockInfo : ControlInfo, IFontBasedControl
    {
        /// <summary>
        /// Backing fields for the public properties; each setter routes its change through the base
        /// SetProperty.
        /// </summary>
        private string _text;
        private string _format;
        private string _font;
        private VerticalAlignment _vAlign;
        private TextAlignment _align;
        private TextBlockOrientations _orientation;
        private bool _scrollable;

        [Display(Name = "_General_Text_1", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        [DefaultDialog]
        [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor), null)]
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Null becomes an empty string, so the binding helpers and ToXaml always receive a
                // string once Text has been set.
                SetProperty(value ?? string.Empty, ref _text, "Text");
            }
        }

        [Display(Name = "_General_Format", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(FormatPropertyEditor), typeof(FormatPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFormatEditor), null)]
        [Obdenix.Designer.Core.CopyableStyle]
        public string Format
        {
            get
            {
                return _format;
            }
            set
            {
                // Null becomes an empty string, as with Text.
                SetProperty(value ?? string.Empty, ref _format, "Format");
            }
        }

        [Display(Name = "_General_Orientation", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<TextBlockOrientations>))]
        [Obdenix.Designer.Core.CopyableStyle]
        public TextBlockOrientations Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                SetProperty(value, ref _orientation, "Orientation");
            }
        }

        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        [Obdenix.Designer.Core.CopyableStyle]
        public string Font
        {
            get
            {
                return _font;
            }
            set
            {
                // Null is kept as it is here, unlike Text and Format. IsStyleElementUsed compares
                // Font with string.Equals, so a null Font is accepted there.
                SetProperty(value, ref _font, "Font");
            }
        }

        [Display(Name = "_General_AlignHorizontal", GroupName = "_General_Appearance", Order = 2, ResourceType = typeof(Resources))]
        [Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<TextAlignment>))]
        [Obdenix.Designer.Core.CopyableStyle]
        public TextAlignment Align
        {
            get
            {
                return _align;
            }
            set
            {
                SetProperty(value, ref _align, "Align");
            }
        }

        [Display(Name = "_General_AlignVertical", GroupName = "_General_Appearance", Order = 3, ResourceType = typeof(Resources))]
        [Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<VerticalAlignment>))]
        [Obdenix.Designer.Core.CopyableStyle]
        public VerticalAlignment VAlign
        {
            get
            {
                return _vAlign;
            }
            set
            {
                SetProperty(value, ref _vAlign, "VAlign");
            }
        }

        [Display(Name = "_General_Scrollable", GroupName = "_General_Layout", Order = 4, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [Obdenix.Designer.Core.CopyableStyle]
        public bool Scrollable
        {
            get
            {
                return _scrollable;
            }
            set
            {
                SetProperty(value, ref _scrollable, "Scrollable");
            }
        }

        public TextBlockInfo()
        {
            // Format, VAlign and Scrollable are not set here: Format stays null until first
            // assigned, VAlign keeps its zero value (Top), and Scrollable stays false.
            Text = "Text";
            base.Width = 300.0;
            base.Height = 100.0;
            base.Margin = new ThicknessInfo(10.0, 10.0);
            Align = TextAlignment.Left;
            Font = Obdenix.Designer.Core.DefaultFonts.Default;
            base.Padding = new PaddingInfo();
            // The background comes from the theme service's text block colour, not a fixed value.
            base.Background = UI.DesignerTemplates.PackageThemeService.TextBlock.Background;
            Orientation = TextBlockOrientations.Vertical;
        }

        protected override object CloneOverride()
        {
            // Blank instance with constructor defaults, later filled by CloneProperties.
            return new TextBlockInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Copies only the text-specific values; base.CloneProperties copies the shared control
            // settings.
            return base.CloneProperties(clone.As<TextBlockInfo>(delegate (TextBlockInfo c)
            {
                c.Text = Text;
                c.Format = Format;
                c.Font = Font;
                c.VAlign = VAlign;
                c.Align = Align;
                c.Orientation = Orientation;
                c.Scrollable = Scrollable;
            }));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Extends the base list rather than replacing it, so the shared grid properties come
            // first and these names follow in this order.
            IList propertiesForGrid = base.GetPropertiesForGrid(isDragging);
            propertiesForGrid.Add("Text");
            propertiesForGrid.Add("Format");
            propertiesForGrid.Add("Font");
            propertiesForGrid.Add("Align");
            propertiesForGrid.Add("VAlign");
            propertiesForGrid.Add("Title");
            propertiesForGrid.Add("Subtitle");
            propertiesForGrid.Add("ShadowDepth");
            propertiesForGrid.Add("Background");
            propertiesForGrid.Add("Padding");
            propertiesForGrid.Add("TappedEvent");
            propertiesForGrid.Add("Scrollable");
            return propertiesForGrid;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // A null element passes a null name through to the helper; only Text is searched for
            // the element name.
            return BindingHelper.ContainsElementName(Text, element?.Name, this, true);
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // string.Equals compares ordinally and with case, so a font "Heading" matches a style
            // named "Heading" but not "heading"; failing that, the style counts as used if it is
            // named in the conditional formatting.
            return string.Equals(Font, style.Name) || BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting);
        }

        public override IList<string> GetDataElementReferences()
        {
            // References are read from Text only, matching IsDataElementUsed.
            return BindingHelper.GetDataElementReferences(Text, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Passes the property name rather than its value, so a rename such as Price to Cost is
            // applied to the Text property.
            BindingHelper.UpdateElementName("Text", oldName, newName, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixTextBlock");
            // The base writes the shared attributes first; everything below adds attributes to the
            // same open element.
            base.ToXaml(writer);
            // Null or empty Format and Font write no attribute; the alignment and orientation
            // values below are always written as their enum names, for example "Top" and "Left".
            if (Format.IsNotNullOrEmpty())
            {
                writer.WriteAttributeString("Format", Format);
            }
            if (Font.IsNotNullOrEmpty())
            {
                writer.WriteAttributeString("Font", Font);
            }
            writer.WriteAttributeString("VAlign", VAlign.ToString());
            writer.WriteAttributeString("Align", Align.ToString());
            writer.WriteAttributeString("Orientation", Orientation.ToString());
            ScriptBinder scriptBinder = new ScriptBinder();
            // Script text is bound through the binder and gets no literal Text attribute; any
            // other text is converted by ToXamlBindingString before it is written.
            if (scriptBinder.IsScriptDefined(Text))
            {
                scriptBinder.BindToProperty("Text", Text);
            }
            else
            {
                writer.WriteAttributeString("Text", ToXamlBindingString(Text));
            }
            // Written as the literal strings True or False.
            writer.WriteAttributeString("Scrollable", Scrollable ? "True" : "False");
            // The binder, holding any Text binding, is handed to the base overload before the
            // element is closed.
            ToXaml(writer, scriptBinder);
            WriteEndElement(writer);
        }
    }
}
