/*
 * Holds the designer-side settings of a flat button: its text and font, on top of the layout and
 * appearance values kept by the ControlInfo base. The class attributes tie the model to its visual
 * item, properties dialog, script mock and a Tapped event. Validation and the data-element and
 * style lookups all inspect Text or Font. ToXaml emits a controls:ObdenixButtonFlat element and
 * sends Text either to a script binder or into a plain attribute.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using Obdenix.Localization;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("ButtonFlat")]
    [AssociatedVisual(typeof(Controls.ButtonFlatItem))]
    [AssociatedDialog(typeof(Views.ControlPropertiesDialog))]
    [AssociatedMock(typeof(ButtonFlatMock))]
    [AssociatedEvent("Tapped", typeof(RoutedEventArgsMock))]
    [LocalizedDisplayName("_General_Button")]
    [DisplayIcon("pb_control_button")]
    internal class ButtonFlatInfo : ControlInfo, IFontBasedControl
    {
        #region Private variables

        private string _text;
        private string _font;

        #endregion

        #region Properties

        /// <summary>
        /// Text
        /// </summary>
        [Display(Name = "_General_Data_Text", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(Controls.TextPropertyEditor), typeof(Controls.TextPropertyEditor))]
        [ConditionalFormattingProperty(typeof(Controls.ConditionDataSourceSelectorEditor))]
        [ControlPropertiesDialog(typeof(Controls.ControlSingleValuePropertyEditor))]
        [DefaultDialog]
        public string Text
        {
            get { return _text; }
            // Null is stored as an empty string, so once the constructor has run Text is never
            // null, and the helpers below receive it without a null check.
            set { SetProperty(value ?? string.Empty, ref _text); }
        }

        /// <summary>
        /// Font
        /// </summary>
        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(Controls.FontPropertyEditor), typeof(Controls.FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(Controls.ConditionFontEditor))]
        public string Font
        {
            get { return _font; }
            // Font is not null-guarded like Text; IsStyleElementUsed compares it with
            // string.Equals, so a null Font never matches a style.
            set { SetProperty(value, ref _font); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        ///</summary>
        public ButtonFlatInfo()
        {
            // Defaults for a newly created button: 300 by 82, a margin built from (10, 10) and a
            // grey ARGB background string.
            Text = "Click Me";
            Width = 300d;
            Height = 82d;
            Font = DefaultFonts.Default;
            Margin = new ThicknessInfo(10d, 10d);
            Background = "#FFC0C0C0";
        }

        protected override object CloneOverride()
        {
            // Returns a bare instance with constructor defaults; CloneProperties then overwrites
            // Text and Font with this object's values.
            return new ButtonFlatInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ButtonFlatInfo>(c =>
            {
                c.Text = Text;
                c.Font = Font;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            // IsNullOrWhiteSpace also rejects text such as "   ", which the setter accepts.
            if (string.IsNullOrWhiteSpace(Text))
            {
                messages.AddError(ResourcesHelper.GetValue("ButtonFlatInfo_TextForTheControl_Button_IsMissing_"));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Appends this control's properties after those the base returns, in this order, so
            // TappedEvent ends up last.
            var list = base.GetPropertiesForGrid(isDragging);
            list.Add(nameof(Text));
            list.Add(nameof(Font));
            list.Add(nameof(Background));
            list.Add(nameof(TappedEvent));
            return list;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // A null element gives the helper a null name instead of throwing here.
            return BindingHelper.ContainsElementName(Text, element?.Name, this, true);
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // style must not be null, since its Name is read directly; a match on either the Font
            // or a conditional-formatting rule counts as use.
            return string.Equals(Font, style.Name)
                || BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting);
        }

        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferences(Text, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // The property is passed by name, so the helper rewrites Text on this object when a
            // data element is renamed from oldName to newName.
            BindingHelper.UpdateElementName(nameof(Text), oldName, newName, this, true);
        }

        #endregion

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixButtonFlat");
            ToXamlWithoutShadowControl(writer);

            var scriptBinder = new ScriptBinder();

            // Text containing script goes to the binder instead of an attribute, so only one of
            // the two paths writes Text.
            if (scriptBinder.IsScriptDefined(Text))
            {
                scriptBinder.BindToProperty(nameof(Text), Text);
            }
            else
            {
                writer.WriteAttributeString(nameof(Text), ToXamlBindingString(Text));
            }
            // A null or empty Font writes no attribute at all.
            if (!string.IsNullOrEmpty(Font))
            {
                writer.WriteAttributeString(nameof(Font), Font);
            }

            // Attributes are written before this call and WriteEndElement, because an XmlWriter
            // refuses attributes once the element has content.
            ToXaml(writer, scriptBinder);
            WriteEndElement(writer);
        }
    }
}
