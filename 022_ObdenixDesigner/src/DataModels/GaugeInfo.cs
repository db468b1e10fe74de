/*
 * Holds the designer-side settings of a gauge control (value range, current value, unit, number
 * format, colors, fonts and bar width) and turns them into a XAML element. Minimum, Maximum and
 * Value are kept as strings, so each may hold either a number or a binding. Validate accepts
 * either form, and the BindingHelper calls find and rename data element references inside just
 * these three. ValueFont and UnitFont hold style names, so style lookups and renames go through
 * them. Cloning, the property-grid list and XAML output each combine base-class behaviour with the
 * gauge's own members, and subclasses extend them the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.Views;
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
	/// <summary>
	/// Abstract: a concrete gauge type derives from it, and ToXaml builds the XAML element name
	/// from that derived type's name.
	/// </summary>
	[AssociatedMock(typeof(GaugeMock))]
	[AssociatedDialog(typeof(ControlPropertiesDialog))]
	abstract internal class GaugeInfo : ControlInfo
	{
		/// <summary>
		/// The defaults give a 300 by 300 gauge with range 0 to 100 and value 0 formatted as N0.
		/// SetUnchanged comes last so that it sees every default already assigned, and a subclass
		/// constructor that sets further defaults calls it again.
		/// </summary>
		public GaugeInfo()
		{
			Width				= 300;
            Height				= 300;
			Margin				= new ThicknessInfo(10, 10);
			
			ScaleWidth			= 26;
			ScaleBrush			= "LightGray";
			ScaleTickBrush		= "Transparent";
			TickBrush			= "Transparent";
			TrailBrush			= "#FF00717F";
			NeedleBrush			= "Transparent"; 
			
			Minimum				= "0";
			Maximum				= "100";
			Unit				= string.Empty;
			Value				= "0";
			ValueStringFormat	= "N0";

            ShowValue           = true;

			ValueFont			= DefaultFonts.Small;
			UnitFont			= DefaultFonts.Small;

			Padding				= new PaddingInfo();

			SetUnchanged();
		}


		private double _scaleWidth;
		private string _scaleBrush;
		private string _scaleTickBrush;
		private string _tickBrush;
		private string _trailBrush;
		private string _needleBrush;
		/// <summary>
		/// Minimum, Maximum and Value are strings because each may hold either a number or a
		/// binding; Validate accepts both forms, and the data element helpers search only these
		/// three.
		/// </summary>
		private string _minimum;
		private string _maximum;
		private string _unit;
		private string _value;
		private string _valueStringFormat;
		private string _valueFont;
		private string _unitFont;
		private bool _showValue;

		
		
		/// <summary>
		/// Gibt den Wert des Gauge-Steuerelementes an.
		/// </summary>
		[Display(Name = "_General_Data_Value", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
		[ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number")]
		[DefaultDialog] 
		public string Value
		{
			get { return _value; }

			set { SetProperty(value, ref _value, "Value"); }
		}


		/// <summary>
		/// Minimaler Wert des Gauge-Steuerelementes.
		/// </summary>
		[Display(Name = "_General_Minimum", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[Editor(typeof(TextPropertyEditor), typeof(NumberOrStringPropertyEditor))]
		[ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number")]
		public string Minimum
		{
			get { return _minimum; }

			set { SetProperty(value, ref _minimum, "Minimum"); }
		}


		/// <summary>
		/// Maximaler Wert des Gauge-Steuerelementes.
		/// </summary>
		[Display(Name = "_General_Maximum", GroupName = "_General_General", Order = 6, ResourceType = typeof(Resources))]
		[Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(NumberOrStringPropertyEditor))]
		[ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number")]
        public string Maximum
		{
			get { return _maximum; }

			set { SetProperty(value, ref _maximum, "Maximum"); }
		}

		/// <summary>
		/// Gibt das Zahlenformat (z. B. N0) für den Anzeigewert an.
		/// </summary>
		[Display(Name = "GaugeInfo_ValueFormat", GroupName = "_General_General", Order = 7, ResourceType = typeof(Resources))]
		[Category("Gen")]
		public string ValueStringFormat
		{
			get { return _valueStringFormat; }

			set { SetProperty(value, ref _valueStringFormat, "ValueStringFormat"); }
		}

		/// <summary>
		/// Gibt die Einheit für das Gauge-Steuerelement an.
		/// </summary>
		[Display(Name = "_General_Unit", GroupName = "_General_General", Order = 8, ResourceType = typeof(Resources))]
		[Category("Gen")]
		public string Unit
		{
			get { return _unit; }

			set { SetProperty(value, ref _unit, "Unit"); }
		}

		/// <summary>
		/// Gibt die Schriftart der Anzeige an.
		/// </summary>
		[Display(Name = "_General_ValueFont", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
		[Category("App")]
		[Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
		[ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
		public string ValueFont
		{
			get { return _valueFont; }

			set { SetProperty(value, ref _valueFont, "ValueFont"); }
		}

		/// <summary>
		/// Gibt die Schriftart der Einheit an.
		/// </summary>
		[Display(Name = "GaugeInfo_UnitFont", GroupName = "_General_Appearance", Order = 1, ResourceType = typeof(Resources))]
		[Category("App")]
		[Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
		[ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
		public string UnitFont
		{
			get { return _unitFont; }

			set { SetProperty(value, ref _unitFont, "UnitFont"); }
		}

		[Display(Name = "_General_NeedleColor", GroupName = "_General_Appearance", Order = 16, ResourceType = typeof(Resources))]
		[Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
		[ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
		[ProjectColor]
		public string NeedleBrush
		{
			get { return _needleBrush; }

			set { SetProperty(value, ref _needleBrush, "NeedleBrush"); }
		}

        [Display(Name = "GaugeInfo_OuterTickColor", GroupName = "_General_Appearance", Order = 16, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
		[ProjectColor]
        public string TickBrush
        {
            get { return _tickBrush; }

            set { SetProperty(value, ref _tickBrush, "TickBrush"); }
        }

        /// <summary>
        /// Gibt die Farbe des aktiven Bereichs an.
        /// </summary>
        [Display(Name = "_General_FilledBarColor", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
		[Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
		[ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
		[ProjectColor]
		public string TrailBrush
		{
			get { return _trailBrush; }

			set { SetProperty(value, ref _trailBrush, "TrailBrush"); }
		}

		/// <summary>
		/// Gibt die Farbe des inaktiven Bereichs an.
		/// </summary>
		[Display(Name = "_General_EmptyBarColor", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
		[Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
		[ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
		[ProjectColor]
		public string ScaleBrush
		{
			get { return _scaleBrush; }

			set { SetProperty(value, ref _scaleBrush, "ScaleBrush"); }
		}

		/// <summary>
		/// Gibt die Farbe der Markernbalken an.
		/// </summary>
		[Display(Name = "_General_TickColor", GroupName = "_General_Appearance", Order = 19, ResourceType = typeof(Resources))]
		[Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
		[ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
 		[ProjectColor]
 		public string ScaleTickBrush
		{
			get { return _scaleTickBrush; }

			set { SetProperty(value, ref _scaleTickBrush, "ScaleTickBrush"); }
		}


		/// <summary>
		/// Gibt die Basisbreite des Balkens an.
		/// </summary>
		[Display(Name = "_General_BarWidth", GroupName = "_General_Appearance", Order = 20, ResourceType = typeof(Resources))]
		[Category("App")]
        [ConditionalFormattingProperty(null, null)]
        public double ScaleWidth
		{
			get { return _scaleWidth; }

			// The condition passed here admits zero, positive values and NaN, with an
			// ArgumentOutOfRangeException factory for anything else. Zero still gets through the
			// setter and is reported later by Validate.
			set { SetProperty(value, ref _scaleWidth, "ScaleWidth", value >= 0 || double.IsNaN(value), () => new ArgumentOutOfRangeException("value")); }
		}

        /// <summary>
        /// Gibt an, ob der Wert im Gauge-Steuerelement angezeigt werden soll.
        /// </summary>
        [Display(Name = "_General_ShowValue", GroupName = "_General_Appearance", Order = 21, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty(null, null)]
        public bool ShowValue
        {
            get { return _showValue; }

            set { SetProperty(value, ref _showValue, "ShowValue"); }
        }


		/// <summary>
		/// Adds one error for each broken rule rather than stopping at the first, after the base
		/// class has added its own; Unit and ValueStringFormat are not checked.
		/// </summary>
		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);

			// Zero is reported here even though the setter allows it, while NaN passes both checks
			// because NaN <= 0 is false.
			if (ScaleWidth <= 0)
			{
				messages.AddError(ResourcesHelper.GetValue(@"_General_BarWidthMustNotBeNegative_"));
			}

            // A limit is accepted when it is non-empty and is either an existing binding or text
            // that converts to a double. For example, "100" passes, while "abc" that is no binding
            // fails; the same rule repeats for Minimum and Value.
            if (string.IsNullOrEmpty(Maximum) ||
			    !(BindingHelper.IsBindingExisting(Maximum) || Maximum.TryConvertToDouble(out _)))
            {
                messages.AddError(ResourcesHelper.GetValue(@"_General_InvalidMaximumValueForTheGaugeDiagram"));
			}
            if (string.IsNullOrEmpty(Minimum) ||
                !(BindingHelper.IsBindingExisting(Minimum) || Minimum.TryConvertToDouble(out _)))
			{
                messages.AddError(ResourcesHelper.GetValue(@"_General_InvalidMinimumValueForTheGaugeDiagram"));
			}
            if (string.IsNullOrEmpty(Value) ||
                !(BindingHelper.IsBindingExisting(Value) || Value.TryConvertToDouble(out _)))
			{
                messages.AddError(ResourcesHelper.GetValue(@"_General_InvalidValueForTheGaugeDiagram"));
			}
			// Colors and fonts only need to be non-blank here; this method does not check whether
			// the text names a real color or style.
			if (ScaleBrush.IsNullOrWhiteSpace())
			{
				messages.AddError(ResourcesHelper.GetValue(@"_General_EmptyBarColorIsNotValid_"));
			}
			if (ScaleTickBrush.IsNullOrWhiteSpace())
			{
                messages.AddError(ResourcesHelper.GetValue(@"GaugeInfo_TickColorIsNotValid_"));
			}
            if (TickBrush.IsNullOrWhiteSpace())
			{
                messages.AddError(ResourcesHelper.GetValue(@"GaugeInfo_OuterTickColorIsNotValid_"));
			}
			if (TrailBrush.IsNullOrWhiteSpace())
			{
				messages.AddError(ResourcesHelper.GetValue(@"_General_FilledBarColorIsNotValid_"));
			}
            if (NeedleBrush.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue(@"GaugeInfo_NeedleColorIsNotValid_"));
            }
            if (ValueFont.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue(@"_General_ValueFontIsNotValid_"));
            }
            if (UnitFont.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue(@"GaugeInfo_UnitFontIsNotValid_"));
            }
        }


		/// <summary>
		/// Copies all fourteen gauge settings onto the clone inside the lambda given to As, then
		/// hands the clone to the base class's CloneProperties. A new gauge setting needs a line
		/// here, or clones lose it.
		/// </summary>
		override protected object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<GaugeInfo>(clone =>
			{
				clone.ScaleWidth = ScaleWidth;
				clone.ScaleBrush = ScaleBrush;
				clone.ScaleTickBrush = ScaleTickBrush;
                clone.TickBrush = TickBrush;
                clone.TrailBrush = TrailBrush;
                clone.NeedleBrush = NeedleBrush;
                clone.Minimum = Minimum;
				clone.Maximum = Maximum;
				clone.Unit = Unit;
				clone.Value = Value;
				clone.ValueStringFormat = ValueStringFormat;
                clone.ShowValue = ShowValue;
                clone.ValueFont = ValueFont;
                clone.UnitFont = UnitFont;
			}));
		}

		
		/// <summary>
		/// Extends the base list with the gauge settings plus base members such as Background,
		/// Title and Padding. Subclasses call this first and then add or remove names, as the
		/// linear gauge does with TickBrush.
		/// </summary>
		public override IList GetPropertiesForGrid(bool isDragging = false)
		{
			IList properties = base.GetPropertiesForGrid(isDragging);

            properties.Add(nameof(ScaleWidth));
            properties.Add(nameof(ScaleBrush));
            // The two opacity entries are plain strings rather than nameof references, so the
            // compiler ties them to no member.
            properties.Add("ScaleBrushOpacity");
            properties.Add(nameof(ScaleTickBrush));
            properties.Add(nameof(TickBrush));
            properties.Add(nameof(TrailBrush));
            properties.Add("TrailBrushOpacity");
			properties.Add(nameof(NeedleBrush));
            properties.Add(nameof(Minimum));
			properties.Add(nameof(Maximum));
            properties.Add(nameof(Unit));
			properties.Add(nameof(Value));
			properties.Add(nameof(ValueStringFormat));
            properties.Add(nameof(ShowValue));
            properties.Add(nameof(ValueFont));
			properties.Add(nameof(UnitFont));
			properties.Add(nameof(Background));
			properties.Add(nameof(Title));
			properties.Add(nameof(Subtitle));
			properties.Add(nameof(ShadowDepth));
			properties.Add(nameof(Padding));

			return properties;
		}


		/// <summary>
		/// Value, Minimum and Maximum are searched for data element names.
		/// </summary>
		public override bool IsDataElementUsed(DataElementInfo element)
		{
			// A null element is passed on as a null name rather than dereferenced.
			return BindingHelper.ContainsElementName([Value, Minimum, Maximum], element?.Name, this, true);
		}


        /// <summary>
        /// A style counts as used when either font names it exactly (ordinal, case-sensitive
        /// comparison) or when a conditional formatting rule refers to it.
        /// </summary>
        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // A null ValueFont or UnitFont matches no style; a null style still throws.
            return string.Equals(ValueFont, style.Name) ||
                   string.Equals(UnitFont, style.Name) ||
                   BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting);
		}


        /// <summary>
        /// The base class updates its own style references first; each font is then passed through
        /// UpdateStyleName and assigned back through its setter.
        /// </summary>
        public override void UpdateStyleReferences(string oldName, string newName)
        {
            base.UpdateStyleReferences(oldName, newName);

            ValueFont = BindingHelper.UpdateStyleName(ValueFont, oldName, newName);
			UnitFont  = BindingHelper.UpdateStyleName(UnitFont , oldName, newName);
		}


		/// <summary>
		/// Reads the same three strings that IsDataElementUsed searches, so adding a bound property
		/// means extending this array, that one and the one below.
		/// </summary>
		public override IList<string> GetDataElementReferences() => BindingHelper.GetDataElementReferences([Value, Minimum, Maximum], this, true);


        /// <summary>
        /// Unlike the two lookups above, this passes the names of the three properties, not their
        /// current values, together with this object.
        /// </summary>
        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            BindingHelper.UpdateElementName([nameof(Value), nameof(Minimum), nameof(Maximum)], oldName, newName, this, true);
		}


		/// <summary>
		/// Element name comes from the type name with "Info" removed. For example, LinearGaugeInfo
		/// is written as controls:ObdenixLinearGauge.
		/// </summary>
		public override void ToXaml(XmlTextWriter writer)
		{
			var typeName = "controls:Obdenix" + GetType().Name.Replace("Info", string.Empty);

			// Attributes must follow WriteStartElement and come before any child content. For that
			// reason base.ToXaml and the gauge attributes run on the open element first, and the
			// overload called at the end is where subclasses add theirs.
			writer.WriteStartElement(typeName);
			base.ToXaml(writer);
			// Invariant culture keeps the decimal point, so a width of 12.5 is written as 12.5
			// even under a culture that uses a comma.
			writer.WriteAttributeString("ScaleWidth", ScaleWidth.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("ScaleTickBrush", ScaleTickBrush);
			writer.WriteAttributeString("TickBrush", TickBrush);
			writer.WriteAttributeString("NeedleBrush", NeedleBrush);
			writer.WriteAttributeString("Maximum", ToXamlBindingString(Maximum));
			writer.WriteAttributeString("Minimum", ToXamlBindingString(Minimum));
			writer.WriteAttributeString("Unit", Unit ?? string.Empty);
			writer.WriteAttributeString("UnitFont", UnitFont.ToStaticResourceString());
			writer.WriteAttributeString("Value", ToXamlBindingString(Value));
			writer.WriteAttributeString("ValueFont", ValueFont.ToStaticResourceString());
			writer.WriteAttributeString("ValueStringFormat", ValueStringFormat.ToString(CultureInfo.InvariantCulture));
			// bool.ToString writes True or False.
			writer.WriteAttributeString("ShowValue", ShowValue.ToString());
			writer.WriteAttributeString("ScaleBrush", ScaleBrush);
			writer.WriteAttributeString("TrailBrush", TrailBrush);

			// The cast selects the ScriptBinder overload, which LinearGaugeInfo overrides to write
			// its own attributes before calling back into the base.
			ToXaml(writer, (ScriptBinder) null);

			WriteEndElement(writer);
		}
	}
}
