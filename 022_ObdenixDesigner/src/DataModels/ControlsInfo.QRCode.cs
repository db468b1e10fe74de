/*
 * Holds the designer data model for a code control, QR by default, whose Value can be literal text
 * or a binding to data elements. The three data-element methods keep those references visible and
 * renamable, and ToXaml writes the element with the value turned into a binding string.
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
using ObjectExtensions = Obdenix.Designer.Core.ObjectExtensions;

namespace Obdenix.Designer.DataModels
{
	[DebuggerDisplay("QR Code")]
	[LocalizedDisplayName("MainWindow_QRCode")]
	[DisplayIcon("pb_control_qr_code")]
	[AssociatedMock(typeof(QRCodeMock))]
	[AssociatedVisual(typeof(QRCodeItem))]
	[AssociatedDialog(typeof(ControlPropertiesDialog))]
	[PbControlEditor(typeof(QRCodeInfoEditor), typeof(MultipleQRCodeInfoEditor))]
	internal class QRCodeInfo : ControlInfo
	{
		/// <summary>
		/// Used both as the initial Value and as the fallback ToXaml writes whenever Value is
		/// blank.
		/// </summary>
		public const string DefaultValue = "http://www.dashboards.example";

		private string _value;

		private string _color;

		/// <summary>
		/// Code format written by its enum name; the constructor sets QR_Code.
		/// </summary>
		private Obdenix.Designer.Core.PBBarcodeFormat _type;

		[Display(Name = "_General_Value", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[DefaultDialog]
		[Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
		[ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				SetProperty(value, ref _value, "Value");
			}
		}

		[Display(Name = "_General_Color_1", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
        [ProjectColor(null, null)]
        [CopyableStyle]
		public string Color
		{
			get
			{
				return _color;
			}
			set
			{
				SetProperty(value, ref _color, "Color");
			}
		}

		[Display(Name = "_General_Type", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[ItemsSource(typeof(ControlInfoEnumItemsSource<Obdenix.Designer.Core.PBBarcodeFormat>))]
		[ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
        [CopyableStyle]
		public Obdenix.Designer.Core.PBBarcodeFormat Type
		{
			get
			{
				return _type;
			}
			set
			{
				SetProperty(value, ref _type, "Type");
			}
		}

		public QRCodeInfo()
		{
			Value = DefaultValue;
			Width = 100.0;
			Height = 100.0;
			Margin = new ThicknessInfo(10.0, 10.0);
			Padding = new PaddingInfo();
            // The color comes from the theme's QR code setting at the moment the control is
            // created.
            Color = PackageThemeService.QrCode.Color;
            Type = Obdenix.Designer.Core.PBBarcodeFormat.QR_Code;
		}

		protected override object CloneOverride()
		{
			return new QRCodeInfo();
		}

		/// <summary>
		/// Copies the three properties this type declares; inherited properties are handled by the
		/// base call.
		/// </summary>
		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(global::Obdenix.Designer.Core.ObjectExtensions.As(clone, delegate(QRCodeInfo c)
			{
				c.Value = Value;
				c.Color = Color;
                c.Type = Type;
            }));
		}

		public override IList GetPropertiesForGrid(bool isDragging = false)
		{
			IList propertiesForGrid = base.GetPropertiesForGrid(isDragging);
			propertiesForGrid.Add("Value");
			propertiesForGrid.Add("Title");
			propertiesForGrid.Add("Subtitle");
			propertiesForGrid.Add("ShadowDepth");
			propertiesForGrid.Add("Background");
			propertiesForGrid.Add("Padding");
            propertiesForGrid.Add("Type");
            return propertiesForGrid;
		}

		/// <summary>
		/// Only Value is scanned for data element names; a null element passes a null name.
		/// </summary>
		public override bool IsDataElementUsed(DataElementInfo element)
		{
			return BindingHelper.ContainsElementName(Value, element?.Name, this, true);
		}

		public override IList<string> GetDataElementReferences()
		{
			return BindingHelper.GetDataElementReferences(Value, this, true);
		}

		/// <summary>
		/// Targets the property by the name "Value", so renaming the property means changing this
		/// string too.
		/// </summary>
		public override void UpdateDataElementReferences(string oldName, string newName)
		{
			BindingHelper.UpdateElementName("Value", oldName, newName, this, true);
		}

		public override void ToXaml(System.Xml.XmlTextWriter writer)
		{
			writer.WriteStartElement("controls:ObdenixQRCode");
			base.ToXaml(writer);
			// A blank Value is swapped for DefaultValue before conversion, so a cleared field
			// still exports the default content.
			writer.WriteAttributeString("Value", ToXamlBindingString(StringExtensions.IsNullOrWhiteSpace(Value) ? DefaultValue : Value));
            writer.WriteAttributeString("Color", Color);
			// Written by enum member name, for example QR_Code.
			writer.WriteAttributeString("Type", Type.ToString());
			WriteEndElement(writer);
		}
	}
}
