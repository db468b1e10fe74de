/*
 * Describes the data labels of a chart series and turns them into XAML text. The fourteen
 * properties carry the font style name, number format, border, rotation, positions and connector
 * line settings. The constructor fills defaults, partly from PackageThemeService, then calls
 * SetUnchanged. CreateLabelTemplate and CreateConnectorLineStyle each run the matching Write
 * method over a StringBuilder with the presentation namespace declared and return the markup as a
 * string. The Write methods can also take a caller's writer to embed the same markup in a larger
 * document. Font also names a style, so IsStyleElementUsed and UpdateStyleReferences let style
 * usage checks and renames reach it.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Runtime.Controls;
using WPF = System.Windows;

namespace Obdenix.Designer.DataModels
{
	public class SfChartAdornmentLabelInfo : InfoObject
	{
		#region Properties

		// Always serialize because it does not have a default value
		private string _font;
		[Display(Name = "_General_Font", ResourceType = typeof(Resources))]
		[Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
		[ConditionalFormattingProperty(typeof(ConditionFontEditor))]
		public string Font
		{
			get { return _font; }
			set { SetProperty(value, ref _font); }
		}

		// Always serialize because it does not have a default value
		private string _format;
		[Display(Name = "_General_Format", ResourceType = typeof(Resources))]
		[Editor(typeof(FormatPropertyEditor), typeof(FormatPropertyEditor))]
		public string Format
		{
			get { return _format; }
			set { SetProperty(value, ref _format); }
		}

		/// <summary>
		/// An empty value here makes the label template fall back to a red border.
		/// </summary>
		private string _borderBrush;
		[Display(Name = "_General_BorderColor", ResourceType = typeof(Resources))]
		[Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
		[ProjectColor]
		public string BorderBrush
		{
			get { return _borderBrush; }
			set { SetProperty(value, ref _borderBrush); }
		}

		private double _borderThickness;
		[Display(Name = "_General_BorderSize", ResourceType = typeof(Resources))]
		[Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
		public double BorderThickness
		{
			get { return _borderThickness; }
			set { SetProperty(value, ref _borderThickness); }
		}

		private double _borderPadding;
		[Display(Name = "SfChartAdornmentLabelInfo_BorderPadding", ResourceType = typeof(Resources))]
		[Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
		public double BorderPadding
		{
			get { return _borderPadding; }
			set { SetProperty(value, ref _borderPadding); }
		}

		private double _borderCornerRadius;
		[Display(Name = "SfChartAdornmentLabelInfo_BorderCornerRadius", ResourceType = typeof(Resources))]
		[Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
		public double BorderCornerRadius
		{
			get { return _borderCornerRadius; }
			set { SetProperty(value, ref _borderCornerRadius); }
		}

		private double _labelRotationAngle;
		[Display(Name = "_General_LabelRotationAngle", ResourceType = typeof(Resources))]
		public double LabelRotationAngle
		{
			get { return _labelRotationAngle; }
			set { SetProperty(value, ref _labelRotationAngle); }
		}

		private SfChartAdornmentLabelInfoLabelPositions _labelPosition;
		[Display(Name = "_General_LabelPosition", ResourceType = typeof(Resources))]
		[ItemsSource(typeof(ControlInfoEnumItemsSource<SfChartAdornmentLabelInfoLabelPositions>))]
		public SfChartAdornmentLabelInfoLabelPositions LabelPosition
		{
			get { return _labelPosition; }
			set { SetProperty(value, ref _labelPosition); }
		}

		private SfChartAdornmentLabelInfoAdornmentsPositions _adornmentsPosition;
		[Display(Name = "SfChartAdornmentLabelInfo_AdornmentPosition", ResourceType = typeof(Resources))]
		[ItemsSource(typeof(ControlInfoEnumItemsSource<SfChartAdornmentLabelInfoAdornmentsPositions>))]
		public SfChartAdornmentLabelInfoAdornmentsPositions AdornmentsPosition
		{
			get { return _adornmentsPosition; }
			set { SetProperty(value, ref _adornmentsPosition); }
		}

		private bool _showConnectorLine;
		[Display(Name = "SfChartAdornmentLabelInfo_ShowConnectorLine", ResourceType = typeof(Resources))]
		public bool ShowConnectorLine
		{
			get { return _showConnectorLine; }
			set { SetProperty(value, ref _showConnectorLine); }
		}

		private double _connectorHeight;
		[Display(Name = "SfChartAdornmentLabelInfo_ConnectorHeight", ResourceType = typeof(Resources))]
		[Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
		public double ConnectorHeight
		{
			get { return _connectorHeight; }
			set { SetProperty(value, ref _connectorHeight); }
		}

		private string _connectorStroke;
		[Display(Name = "_General_StrokeColor", ResourceType = typeof(Resources))]
		[Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
		[ProjectColor]
		public string ConnectorStroke
		{
			get { return _connectorStroke; }
			set { SetProperty(value, ref _connectorStroke); }
		}

		private double _connectorStrokeThickness;
		[Display(Name = "_General_StrokeThickness", ResourceType = typeof(Resources))]
		[Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
		public double ConnectorStrokeThickness
		{
			get { return _connectorStrokeThickness; }
			set { SetProperty(value, ref _connectorStrokeThickness); }
		}

		private bool _showNullValue;
		[Display(Name = "SfChartAdornmentLabelInfo_ShowNullValue", ResourceType = typeof(Resources))]
		public bool ShowNullValue
		{
			get { return _showNullValue; }
			set { SetProperty(value, ref _showNullValue); }
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Constructor for SfChartAdornmentLabelInfo
		/// </summary>
		public SfChartAdornmentLabelInfo()
		{
			Font = DefaultFonts.Small;
			LabelPosition = SfChartAdornmentLabelInfoLabelPositions.Auto;
			AdornmentsPosition = SfChartAdornmentLabelInfoAdornmentsPositions.Top;
			ConnectorHeight = 20d;
			ConnectorStroke = PackageThemeService.SfChartAdornmentLabel.ConnectorStroke;
			ConnectorStrokeThickness = PackageThemeService.SfChartAdornmentLabel.ConnectorStrokeThickness;
			ShowNullValue = true;
			// Runs after every default above is assigned, so whatever state it records includes
			// all of them.
			SetUnchanged();
		}
		#endregion

		#region Overrides

		public override string ToString()
		{
			// Returns an empty string whatever the property values are.
			return string.Empty;
		}

		protected override object CloneOverride()
		{
			return new SfChartAdornmentLabelInfo();
		}

		/// <summary>
		/// Copies all fourteen properties declared in this class onto the clone, in declaration
		/// order.
		/// </summary>
		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<SfChartAdornmentLabelInfo>(c =>
			{
				c.Font = Font;
				c.Format = Format;
				c.BorderBrush = BorderBrush;
				c.BorderThickness = BorderThickness;
				c.BorderPadding = BorderPadding;
				c.BorderCornerRadius = BorderCornerRadius;
				c.LabelRotationAngle = LabelRotationAngle;
				c.LabelPosition = LabelPosition;
				c.AdornmentsPosition = AdornmentsPosition;
				c.ShowConnectorLine = ShowConnectorLine;
				c.ConnectorHeight = ConnectorHeight;
				c.ConnectorStroke = ConnectorStroke;
				c.ConnectorStrokeThickness = ConnectorStrokeThickness;
				c.ShowNullValue = ShowNullValue;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			// Adds no checks of its own, so only the base rules apply.
			base.Validate(messages);
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// string.Equals(string, string) compares ordinally and is case-sensitive, so a Font of
		/// "Small" does not match a style named "small".
		/// </summary>
		public virtual bool IsStyleElementUsed(StyleInfo style)
		{
			// A null Font, assigned after the constructor set it, matches no style.
			if (string.Equals(Font, style.Name))
				return true;
			return false;
		}

		public virtual void UpdateStyleReferences(string oldName, string newName)
		{
			// Font is replaced by whatever BindingHelper.UpdateStyleName returns for this rename.
			Font = BindingHelper.UpdateStyleName(Font, oldName, newName);
		}

		public virtual void WriteXmlElementsForLabelTemplate(XmlTextWriter writer, bool addXamlNamespace = false)
		{
			// Whitespace-only formats count as absent. This one flag decides both whether the
			// format converter resource is declared and whether Text binds through it.
			bool needsConverter = Format.IsNotNullOrWhiteSpace();

			writer.WriteStartElement("DataTemplate");
			// When false, the caller's enclosing XML must already declare the x and controls
			// prefixes used below whenever a converter is written.
			if (addXamlNamespace)
			{
				writer.WriteAttributeString("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
				if (needsConverter || ShowNullValue == false)
				{
					// Keeps only the simple assembly name. For example, a FullName of "Name,
					// Version=..., Culture=..., PublicKeyToken=..." gives "Name", which is then
					// used in the clr-namespace mapping.
					string runtimeAssembly = typeof(StringToFormattedStringConverter).Assembly.FullName.Split(new[] { ',' }).First().Trim();
					writer.WriteAttributeString("xmlns:x", "http://schemas.microsoft.com/winfx/2006/xaml");
					writer.WriteAttributeString("xmlns:controls", "clr-namespace:Obdenix.Runtime.Controls;assembly=" + runtimeAssembly);
				}
			}

			writer.WriteStartElement("Grid");

			// This is the same condition that guards the prefix declarations above, so the
			// resources block only appears when at least one converter is needed.
			if (needsConverter || ShowNullValue == false)
			{
				writer.WriteStartElement("Grid.Resources");
				if (needsConverter)
				{
					writer.WriteStartElement("controls:StringToFormattedStringConverter");
					writer.WriteAttributeString("x:Key", "formatConv");
					writer.WriteEndElement();
				}
				if (ShowNullValue == false)
				{
					writer.WriteStartElement("controls:LabelValueToVisiblityConverter");
					writer.WriteAttributeString("x:Key", "visibilityConv");
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}

			writer.WriteStartElement("Border");
			// An empty brush falls back to "Red", which makes the border visible even when no
			// color is set.
			writer.WriteAttributeString("BorderBrush", BorderBrush.IsNullOrEmpty() ? "Red" : BorderBrush);
			// InvariantCulture makes 1.5 come out as "1.5" and not "1,5" under cultures that use a
			// decimal comma, which XAML would not parse.
			writer.WriteAttributeString("BorderThickness", BorderThickness.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Padding", BorderPadding.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("CornerRadius", BorderCornerRadius.ToString(CultureInfo.InvariantCulture));
			if (ShowNullValue == false)
			{ 
				// Binds visibility to the label value through visibilityConv, which is declared in
				// Grid.Resources under the same ShowNullValue condition.
				writer.WriteAttributeString("Visibility", "{Binding Converter={StaticResource visibilityConv}}");
			}

			writer.WriteStartElement("TextBlock");

			// Add Text Attribute
			if (needsConverter)
			{
				// The format is wrapped in single quotes inside the binding markup, so embedded
				// quotes are escaped. For example, 0' pcs' becomes 0\' pcs\'.
				string format = Format?.Replace("'", "\\'") ?? String.Empty;

				writer.WriteAttributeString("Text", "{Binding Converter={StaticResource formatConv}, ConverterParameter='" + format + "'}");
			}
			else
			{
				// Without a format, the raw bound value is shown as is.
				writer.WriteAttributeString("Text", "{Binding}");
			}

			if (Font.IsNullOrWhiteSpace() == false)
			{
				// Takes the package from ObjectContext first and ObdenixProject.Package second. If
				// neither is available, no font attributes are written and the TextBlock keeps its
				// default look.
				PackageInfo package = ObjectContext.Get<PackageInfo>() ?? ObdenixProject.Package;
				if (package != null)
				{
					// Looks the style up by the name held in Font. When no style matches, nothing
					// is written; otherwise only the six listed text properties are copied onto
					// the TextBlock.
					StyleInfo style = package.Styles[Font];
					if (style != null)
						style.ToXamlAttributes(writer, new[] { "Foreground", "FontFamily", "FontSize", "FontStyle", "FontWeight", "TextDecorations" });
				}
			}

			// </TextBlock>
			writer.WriteEndElement();

			// </Border>
			writer.WriteEndElement();

			// </Grid>
			writer.WriteEndElement();

			// </DataTemplate>
			writer.WriteEndElement();
		}

		public virtual void WriteXmlElementsForConnectorLineStyle(XmlTextWriter writer, bool addXamlNamespace = false)
		{
			// Produces a Style targeting Path with two setters, Stroke and StrokeThickness.
			// ConnectorHeight and ShowConnectorLine play no part here.
			writer.WriteStartElement("Style");
			writer.WriteAttributeString("TargetType", "Path");
			if (addXamlNamespace)
			{
				writer.WriteAttributeString("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
			}

			writer.WriteStartElement("Setter");
			writer.WriteAttributeString("Property", "Stroke");
			// An empty stroke falls back to "Red", matching the border fallback in the label
			// template.
			writer.WriteAttributeString("Value", ConnectorStroke.IsNullOrEmpty() ? "Red" : ConnectorStroke);
			writer.WriteEndElement();

			writer.WriteStartElement("Setter");
			writer.WriteAttributeString("Property", "StrokeThickness");
			writer.WriteAttributeString("Value", ConnectorStrokeThickness.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		public virtual string CreateLabelTemplate()
		{
			// The using blocks dispose the writers before sb.ToString(), so everything
			// XmlTextWriter buffered has reached the builder. No XML declaration is written
			// because WriteStartDocument is never called.
			var sb = new System.Text.StringBuilder();
			using (TextWriter tw = new StringWriter(sb))
			{
				using (XmlTextWriter writer = new XmlTextWriter(tw))
				{
					WriteXmlElementsForLabelTemplate(writer, true);
				}
			}
			return sb.ToString();
		}

		public virtual string CreateConnectorLineStyle()
		{
			// This is the same string-building pattern as CreateLabelTemplate, with the namespace
			// declared so the Style stands alone.
			var sb = new System.Text.StringBuilder();
			using (TextWriter tw = new StringWriter(sb))
			{
				using (XmlTextWriter writer = new XmlTextWriter(tw))
				{
					WriteXmlElementsForConnectorLineStyle(writer, true);
				}
			}
			return sb.ToString();
		}
		#endregion
	}
}
