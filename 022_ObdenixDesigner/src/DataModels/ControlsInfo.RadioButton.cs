/*
 * Holds the designer data model for a radio button with bindable IsChecked and Text, a group key,
 * colors and label layout. IsChecked and Text may be literals, data bindings or scripts, so the
 * data-element methods scan both and ToXaml chooses for each whether to write an attribute or hand
 * it to a ScriptBinder. Validate requires a non-blank group, and ToXaml turns the two colors into
 * several circle attributes.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;
using System.Collections.Generic;
using Obdenix.Localization;
using Obdenix.Localization;
using System;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Scripting;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Obdenix.Controls;
using ObjectExtensions = Obdenix.Designer.Core.ObjectExtensions;

namespace Obdenix.Designer.DataModels
{
	[DebuggerDisplay("RadioButton: {Text}")]
	[LocalizedDisplayName("MainWindow_RadioButton")]
	[DisplayIcon("pb_control_radio_button")]
	[AssociatedMock(typeof(RadioButtonMock))]
	[AssociatedVisual(typeof(Controls.RadioButtonItem))]
	[AssociatedDialog(typeof(ControlPropertiesDialog))]
	[AssociatedEvent("Checked", typeof(RoutedEventArgsMock))]
	[AssociatedEvent("Unchecked", typeof(RoutedEventArgsMock))]
	[PbControlEditor(typeof(RadioButtonInfoEditor), typeof(MultipleRadioButtonInfoEditor))]
	internal class RadioButtonInfo : ControlInfo, IFontBasedControl
	{
		/// <summary>
		/// Kept as a string rather than a bool so it can hold a literal such as "True", a data
		/// binding or a script.
		/// </summary>
		private string _isChecked;

		private string _text;

		private string _groupName;

		private string _font;

		private ThicknessInfo _labelPadding;

		private ControlLabelPlacement _labelPosition;

		private string _primaryColor;

		private string _secondaryColor;

		private bool _isEnabled;

		/// <summary>
		/// Set to true by the constructor and exported as the IsNewControl attribute.
		/// </summary>
		private bool _isNewControl;

		[Display(Name = "_General_IsChecked", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[Editor(typeof(BooleanPropertyEditor), typeof(BooleanPropertyEditor))]
		[ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Boolean", true)]
		public string IsChecked
		{
			get
			{
				return _isChecked;
			}
			set
			{
				SetProperty(value, ref _isChecked, "IsChecked");
			}
		}

		[Display(Name = "_General_Text_1", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
		[ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
		[DefaultDialog]
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				// Null is stored as empty so later string handling never sees null.
				SetProperty(value ?? string.Empty, ref _text, "Text");
			}
		}

		[Display(Name = "_General_GroupKey", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
		[Category("Gen")]
		public string GroupName
		{
			get
			{
				return _groupName;
			}
			set
			{
				// Null becomes empty, which Validate then reports as a missing group.
				SetProperty(value ?? string.Empty, ref _groupName, "GroupName");
			}
		}

		[Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
		[Category("App")]
		[Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
		[CopyableStyle]
        public string Font
		{
			get
			{
				return _font;
			}
			set
			{
				SetProperty(value, ref _font, "Font");
			}
		}

		[CopyableStyle]
		public ThicknessInfo LabelPadding
		{
			get
			{
				return _labelPadding;
			}
			set
			{
				SetProperty(value, ref _labelPadding, "LabelPadding");
			}
		}

		[ItemsSource(typeof(ControlInfoEnumItemsSource<ControlLabelPlacement>))]
        [CopyableStyle]
		public ControlLabelPlacement LabelPosition
		{
			get
			{
				return _labelPosition;
			}
			set
			{
				SetProperty(value, ref _labelPosition, "LabelPosition");
			}
		}

		[Display(Name = "_General_PrimaryColor", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
		[Category("App")]
		[Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
		[ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
		[ProjectColor(null, null)]
		[CopyableStyle]
		public string PrimaryColor
		{
			get
			{
				return _primaryColor;
			}
			set
			{
				SetProperty(value, ref _primaryColor, "PrimaryColor");
			}
		}

		[Display(Name = "_General_SecondaryColor", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
		[Category("App")]
		[Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
		[ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
		[ProjectColor(null, null)]
		[CopyableStyle]
		public string SecondaryColor
		{
			get
			{
				return _secondaryColor;
			}
			set
			{
				SetProperty(value, ref _secondaryColor, "SecondaryColor");
			}
		}

		[Display(Name = "_General_IsEnabled", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources))]
		[Category("Lay")]
		[ConditionalFormattingProperty(typeof(ConditionBooleanEditor), null)]
		[CopyableStyle]
		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				SetProperty(value, ref _isEnabled, "IsEnabled");
			}
		}
		
		public bool IsNewControl
		{
			get
			{
				return _isNewControl;
			}
			set
			{
				SetProperty(value, ref _isNewControl, "IsNewControl");
			}
		}

		public RadioButtonInfo()
		{
			// A new radio button starts checked with the literal "True".
			IsChecked = "True";
			Text = "Text";
			// Every new radio button gets the same group key, so all of them start in one group
			// until renamed.
			GroupName = "Group1";
			Font = DefaultFonts.Default;
			Width = 400.0;
			Height = 50.0;
			Margin = new ThicknessInfo(10.0, 10.0);
            PrimaryColor = PackageThemeService.RadioButton.PrimaryColor;
            SecondaryColor = PackageThemeService.RadioButton.SecondaryColor;
			IsEnabled = true;
			// Only the left side is padded, by 20, which fits the default label placement on the
			// right.
			LabelPadding = new ThicknessInfo(20.0, 0.0, 0.0, 0.0);
			LabelPosition = ControlLabelPlacement.Right;
            IsNewControl = true;
		}

		protected override object CloneOverride()
		{
			return new RadioButtonInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(global::Obdenix.Designer.Core.ObjectExtensions.As(clone, delegate(RadioButtonInfo c)
			{
				c.IsChecked = IsChecked;
				c.Text = Text;
				c.GroupName = GroupName;
				c.Font = Font;
                c.PrimaryColor = PrimaryColor;
                c.SecondaryColor = SecondaryColor;
				c.IsEnabled = IsEnabled;
				c.LabelPadding = LabelPadding;
				c.LabelPosition = LabelPosition;
                c.IsNewControl = IsNewControl;
			}));
		}

		/// <summary>
		/// The setter turns null into empty, so this check catches both empty and whitespace-only
		/// keys.
		/// </summary>
		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);
			if (StringExtensions.IsNullOrWhiteSpace(GroupName))
			{
				messages.AddError(ResourcesHelper.GetValue("RadioButtonInfo_GroupNameMustBeDefinedForRadioButton_"));
			}
		}

		public override IList GetPropertiesForGrid(bool isDragging = false)
		{
			IList propertiesForGrid = base.GetPropertiesForGrid(isDragging);
			propertiesForGrid.Add("IsChecked");
			propertiesForGrid.Add("Text");
			propertiesForGrid.Add("GroupName");
			propertiesForGrid.Add("Font");
			propertiesForGrid.Add("PrimaryColor");
			propertiesForGrid.Add("SecondaryColor");
			propertiesForGrid.Add("IsEnabled");
			// These entries expose the Checked and Unchecked events declared in the class
			// attributes.
			propertiesForGrid.Add("CheckedEvent");
			propertiesForGrid.Add("UncheckedEvent");
			propertiesForGrid.Add("LabelPadding");
			propertiesForGrid.Add("LabelPosition");
			return propertiesForGrid;
		}

		public override bool IsDataElementUsed(DataElementInfo element)
		{
			// Both bindable properties are scanned, so a data element referenced from either
			// counts as used.
			return BindingHelper.ContainsElementName(new string[2] { IsChecked, Text }, element?.Name, this, true);
		}

		public override IList<string> GetDataElementReferences()
		{
			return BindingHelper.GetDataElementReferences(new string[2] { IsChecked, Text }, this, true);
		}

		public override void UpdateDataElementReferences(string oldName, string newName)
		{
			// Property names must match the order of the values scanned above, IsChecked first and
			// then Text.
			BindingHelper.UpdateElementName(new string[2] { "IsChecked", "Text" }, oldName, newName, this, true);
		}

		public override void ToXaml(System.Xml.XmlTextWriter writer)
		{
			writer.WriteStartElement("controls:ObdenixRadioButton");
			// This writes the shared attributes without going through the base ToXaml that the
			// other controls use.
			ToXamlWithoutShadowControl(writer);
			// Collects properties bound to scripts; it is handed to ToXaml(writer, scriptBinder)
			// at the end so those bindings are written inside this element.
			ScriptBinder scriptBinder = new ScriptBinder();
			// A script-bound IsChecked gets no attribute here; the binder writes it later.
			if (scriptBinder.IsScriptDefined(IsChecked))
			{
				scriptBinder.BindToProperty("IsChecked", IsChecked);
			}
			else
			{
				// If the text does not parse as a designer binding, Parse returns null and the raw
				// string is written, so "True" is exported as it stands.
				writer.WriteAttributeString("IsChecked", DesignerBinding.Parse(IsChecked, false)?.ToXamlBindingString() ?? IsChecked);
			}
			// An empty Font writes no attribute, leaving the rendered control's own default.
			if (!string.IsNullOrEmpty(Font))
			{
				writer.WriteAttributeString("Font", Font);
			}
			if (scriptBinder.IsScriptDefined(Text))
			{
				scriptBinder.BindToProperty("Text", Text);
			}
			else
			{
				writer.WriteAttributeString("Text", DesignerBinding.Parse(Text, false)?.ToXamlBindingString() ?? Text);
			}
			// The setter maps null to empty, so an empty group key still writes an empty GroupName
			// attribute.
			if (GroupName != null)
			{
				writer.WriteAttributeString("GroupName", GroupName);
			}
			// Only the disabled state is written; an enabled button relies on the rendered
			// control's default.
			if (!IsEnabled)
			{
				writer.WriteAttributeString("IsEnabled", "False");
			}
            // One primary color drives three circle attributes, the checked fill and both border
            // brushes; a blank color writes none of them.
            if(PrimaryColor.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("CircleColorChecked", PrimaryColor);
                writer.WriteAttributeString("CircleBorderBrush", PrimaryColor);
                writer.WriteAttributeString("CircleBorderBrushChecked", PrimaryColor);
            }
            // The secondary color fills the circle background in both the checked and unchecked
            // states.
            if (SecondaryColor.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("CircleBackgroundColor", SecondaryColor);
                writer.WriteAttributeString("CircleBackgroundColorChecked", SecondaryColor);
            }
            writer.WriteAttributeString("LabelPadding", LabelPadding.ToString());
            writer.WriteAttributeString("LabelPosition", LabelPosition.ToString());
            writer.WriteAttributeString("IsNewControl", IsNewControl.ToString() );
            // Called last, after every attribute, so the script bindings it writes stay within
            // this element before it is closed.
            ToXaml(writer, scriptBinder);
			WriteEndElement(writer);
		}
	}
}
