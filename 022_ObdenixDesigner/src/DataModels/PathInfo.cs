/*
 * Models a vector shape drawn from path markup, with fill, stroke color and stroke thickness as
 * styled, conditionally formattable properties. The constructor seeds these from the theme's shape
 * defaults and a 100 by 100 size. Subclasses supply the geometry through Data and create fresh
 * instances for cloning, and CloneProperties copies the three style values onto such an instance.
 * ToXaml writes a path element from the base attributes, the geometry and the style values, and
 * routes gradient fills through an attached setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Shape Path")]
    [DisplayName("Shape Path")]
    [AssociatedMock(typeof(PathMock))]
    [PbControlEditor(typeof(PathInfoEditor), typeof(MultiplePathInfoEditor))]
    internal abstract class PathInfo : ShapeInfo
    {
        /// <summary>
        /// Backing fields: _borderSize feeds StrokeThickness, _borderBrush feeds Stroke and _fill
        /// feeds Fill.
        /// </summary>
        private double _borderSize;

        private string _borderBrush;

        private string _fill;

        #region Properties

        [Display(Name = "_General_BackgroundColor", GroupName = "_General_Appearance", Order = 15, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string Fill
        {
            get => _fill;
            set => SetProperty(value, ref _fill);
        }

        [Display(Name = "_General_BorderColor", GroupName = "_General_Appearance", Order = 16, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string Stroke
        {
            get => _borderBrush;
            set => SetProperty(value, ref _borderBrush);
        }

        [Display(Name = "_General_BorderSize", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public double StrokeThickness
        {
            get => _borderSize;
            // SetProperty receives a check that the thickness is zero or more, plus the
            // ArgumentOutOfRangeException to raise for a value such as -1.
            set => SetProperty(value, ref _borderSize, nameof(StrokeThickness), value >= 0, () => new ArgumentOutOfRangeException(nameof(value)));
        }

        /// <summary>
        /// Bypasses SetProperty; subclasses assign the geometry in their constructors and ToXaml
        /// writes it as given.
        /// </summary>
        public string Data { get; set; }

        #endregion

        public PathInfo()
        {
            Fill = PackageThemeService.Shapes.BackgroundColor;
            // Goes through the guarded setter, so the theme's border size must be non-negative.
            StrokeThickness = PackageThemeService.Shapes.BorderSize;
            Stroke = PackageThemeService.Shapes.BorderColor;
            Width = 100.0;
            Height = 100.0;
            Margin = new ThicknessInfo(10.0, 10.0);
        }
        
        protected override object CloneProperties(object clone)
        {
            // Data is not copied here; the clone keeps the geometry that its own constructor
            // assigned.
            return base.CloneProperties(clone.As<PathInfo>(c =>
            {
                c.Stroke = Stroke;
                c.StrokeThickness = StrokeThickness;
                c.Fill = Fill;
            }));
        }

        public override IList GetIgnoredPropertiesForConditionalFormatting()
        {
            // Title, Subtitle, ShadowDepth and Background are excluded from conditional
            // formatting, because a path paints its interior with Fill.
            return new List<string> { "Title", "Subtitle", "ShadowDepth", "Background" };
        }

        public override IList GetPropertiesOrderForConditionalFormatting()
        {
            // Replaces ShapeInfo's Background ordering with Fill.
            return new List<string> { "Fill" };
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            properties.Add(nameof(Stroke));
            properties.Add(nameof(StrokeThickness));
            properties.Add(nameof(Fill));

            return properties;
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixPath");

            // Writes the shared control attributes through the variant that leaves out the shadow
            // control.
            ToXamlWithoutShadowControl(writer);

            writer.WriteAttributeString("Data", Data);
            // Stretch is fixed to Fill so the geometry scales to the control's width and height.
            writer.WriteAttributeString("Stretch", "Fill");

            if (StrokeThickness >= 0)
                writer.WriteAttributeString(nameof(StrokeThickness), StrokeThickness.ToString(CultureInfo.InvariantCulture));

            if (!string.IsNullOrEmpty(Stroke))
                writer.WriteAttributeString(nameof(Stroke), Stroke);

            if (!string.IsNullOrEmpty(Fill))
            {
                // A gradient fill goes to the attached SolidOrGradientSetting with the property
                // name as a prefix, so a Fill value G becomes "Fill:G". A plain color is written
                // directly as Fill.
                if (ColorHelper.IsGradientString(Fill))
                    writer.WriteAttributeString($@"controls:ObdenixXaml.SolidOrGradientSetting", @$"{nameof(Fill)}:{Fill}");
                else
                    writer.WriteAttributeString(nameof(Fill), Fill);
            }
            WriteEndElement(writer);
        }
    }
}
