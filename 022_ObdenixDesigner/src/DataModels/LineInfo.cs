/*
 * Models a straight line element, with line thickness and colour seeded from the theme, cloning,
 * and property grid and conditional formatting lists. ToXaml writes an ObdenixLine element whose
 * endpoints come only from the element's box. When the box is taller than it is wide, it draws a
 * vertical line through the horizontal centre; otherwise it draws a horizontal line through the
 * vertical centre.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Shapes;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Line")]
    [AssociatedVisual(typeof(LineItem))]
    [AssociatedMock(typeof(LineMock))]
    [PbControlEditor(typeof(LineInfoEditor), typeof(MultipleLineInfoEditor))]
    [LocalizedDisplayName("_General_Line")]
    [DisplayIcon("pb_control_line")]
    class LineInfo : ShapeInfo
    {
        /// <summary>
        /// Thickness and colour come from the theme's line settings, and the 100 by 100 box makes a
        /// fresh line horizontal, because equal sides take the else branch in ToXaml.
        /// </summary>
        public LineInfo()
            : base()
        {
            this.LineSize = PackageThemeService.Line.LineSize;
            this.LineBrush = PackageThemeService.Line.LineColor;
            this.Width = 100;
            this.Height = 100;
            this.Margin = new ThicknessInfo(10, 10);
        }

        protected override object CloneOverride()
        {
            return new LineInfo();
        }

        /// <summary>
        /// Copies thickness and colour onto the clone before handing it to the base for the
        /// inherited properties.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<LineInfo>(c =>
            {
                c.LineSize = this.LineSize;
                c.LineBrush = this.LineBrush;
            }));
        }

        private double _lineSize;
        [Display(Name = nameof(Resources._General_LineSize), GroupName = nameof(Resources._General_Appearance), Order = 16, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [ConditionalFormattingProperty(null, nameof(Line.StrokeThickness))]
        [CopyableStyle]
        public double LineSize
        {
            get => this._lineSize;
            // The check value >= 0 and the ArgumentOutOfRangeException factory go to SetProperty
            // together, so negative and NaN thicknesses fail the check.
            set => this.SetProperty(value, ref this._lineSize, nameof(this.LineSize), value >= 0, () => { return new ArgumentOutOfRangeException(nameof(value)); });
        }


        private string _lineBrush;
        [Display(Name = nameof(Resources._General_LineColor), GroupName = nameof(Resources._General_Appearance), Order = 15, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor), nameof(Line.Stroke))]
        [ProjectColor]
        [CopyableStyle]
        public string LineBrush
        {
            get => this._lineBrush;
            set => this.SetProperty(value, ref this._lineBrush);
        }

        /// <summary>
        /// Inherited properties excluded from conditional formatting for a line, returned as a new
        /// list on each call.
        /// </summary>
        public override IList GetIgnoredPropertiesForConditionalFormatting()
        {
            return new List<string>()
            {
                nameof(this.Background),
                nameof(this.Title),
                nameof(this.Subtitle),
                nameof(this.ShadowDepth)
            };
        }

        /// <summary>
        /// Thickness then colour are appended after the base grid properties.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var result = base.GetPropertiesForGrid(isDragging);

            result.Add(nameof(this.LineSize));
            result.Add(nameof(this.LineBrush));

            return result;
        }

        public override void ToXaml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixLine");

            this.ToXamlWithoutShadowControl(writer);

            // Written with invariant culture so fractional thicknesses keep a decimal point
            // whatever the user's locale.
            if (this.LineSize >= 0)
                writer.WriteAttributeString("StrokeThickness", this.LineSize.ToString(System.Globalization.CultureInfo.InvariantCulture));

            if (this.LineBrush != null)
            {
                // Gradient colour strings travel through the attached SolidOrGradientSetting
                // prefixed with "Stroke:", plain colours go to Stroke, and a null colour writes
                // nothing.
                if (ColorHelper.IsGradientString(this.LineBrush))
                {
                    writer.WriteAttributeString("controls:ObdenixXaml.SolidOrGradientSetting", $"Stroke:{this.LineBrush}");
                }
                else
                {
                    writer.WriteAttributeString(nameof(Line.Stroke), this.LineBrush);
                }
            }

            // Worked example: Width 40 and Height 100 give x = 20 and a vertical line from (20,0)
            // to (20,100); Width 100 and Height 100 take the else branch and give (0,50) to
            // (100,50).
            if (this.Width < this.Height)
            {
                // Math.Round rounds halves to even by default, so a width of 5 yields x = 2 and a
                // width of 7 yields x = 4; the far coordinate Y2 is the unrounded Height.
                var x = Math.Round(this.Width / 2);
                writer.WriteAttributeString("X1", x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Y1", "0");
                writer.WriteAttributeString("X2", x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Y2", this.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                var y = Math.Round(this.Height / 2);
                writer.WriteAttributeString("X1", "0");
                writer.WriteAttributeString("Y1", y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("X2", this.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Y2", y.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            this.WriteEndElement(writer);
        }
    }
}
