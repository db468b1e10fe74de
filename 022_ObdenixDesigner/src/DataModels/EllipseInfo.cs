/*
 * Models an ellipse element for the designer, with editable fill, border colour and border size
 * seeded from the theme. It also supports cloning and supplies the lists that drive the property
 * grid and conditional formatting. ToXaml writes an ObdenixEllipse element: inherited settings
 * first, then fill, stroke thickness and stroke, closing through the base helper. A gradient fill
 * string goes to a separate attached setting instead of the plain Fill attribute.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Windows;
using System.Windows.Shapes;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Localization;
using System.Globalization;

namespace Obdenix.Designer.DataModels
{
    [AssociatedVisual(typeof(EllipseItem))]
    [AssociatedMock(typeof(EllipseMock))]
    [PbControlEditor(typeof(EllipseInfoEditor), typeof(MultipleEllipseInfoEditor))]
    [DebuggerDisplay("Ellipse")]
    [LocalizedDisplayName("_General_Ellipse")]
    [DisplayIcon("pb_control_ellipse")]
    class EllipseInfo : ShapeInfo
    {
        /// <summary>
        /// New ellipses take fill, border size and border colour from the current package theme,
        /// then a 100 by 100 size and a ThicknessInfo(10, 10) margin.
        /// </summary>
        public EllipseInfo()
            : base()
        {
            this.Fill = PackageThemeService.Shapes.BackgroundColor;
            this.BorderSize = PackageThemeService.Shapes.BorderSize;
            this.BorderBrush = PackageThemeService.Shapes.BorderColor;
            this.Width = 100;
            this.Height = 100;
            this.Margin = new ThicknessInfo(10, 10);
        }

        protected override object CloneOverride()
        {
            return new EllipseInfo();
        }

        /// <summary>
        /// The lambda copies the three appearance values onto the clone, and the result is passed
        /// to the base so the inherited properties are copied as well.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<EllipseInfo>(c =>
            {
                c.BorderSize = this.BorderSize;
                c.BorderBrush = this.BorderBrush;
                c.Fill = this.Fill;
            }));
        }

        private double _borderSize;
        [Display(Name = nameof(Resources._General_BorderSize), GroupName = nameof(Resources._General_Appearance), Order = 17, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [ConditionalFormattingProperty(typeof(ConditionNonNegativeIntegerUpDownEditor), nameof(Shape.StrokeThickness))]
        [CopyableStyle]
        public double BorderSize
        {
            get => this._borderSize;
            // SetProperty gets the check value >= 0 plus a factory for ArgumentOutOfRangeException
            // used when that check fails; NaN also fails it, since NaN >= 0 is false.
            set =>  this.SetProperty(value, ref this._borderSize, nameof(this.BorderSize), value >= 0, () => { return new ArgumentOutOfRangeException(nameof(value)); });
        }


        private string _borderBrush;
        [Display(Name = nameof(Resources._General_BorderColor), GroupName = nameof(Resources._General_Appearance), Order = 16, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor), nameof(Shape.Stroke))]
        [ProjectColor]
        [CopyableStyle]
        public string BorderBrush
        {
            get => this._borderBrush;
            set => this.SetProperty(value, ref this._borderBrush);
        }

        private string _fill;
        [Display(Name = nameof(Resources._General_BackgroundColor), GroupName = nameof(Resources._General_Appearance), Order = 15, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string Fill
        {
            get => this._fill;
            set => this.SetProperty(value, ref this._fill);
        }

        /// <summary>
        /// Names of inherited properties that conditional formatting leaves out for this shape; a
        /// new list is built on every call.
        /// </summary>
        public override IList GetIgnoredPropertiesForConditionalFormatting()
        {
            return new List<string>()
            {
                nameof(this.Title),
                nameof(this.Subtitle),
                nameof(this.ShadowDepth),
                nameof(this.Background)
            };
        }

        /// <summary>
        /// Only Fill is given an explicit position in the conditional formatting order.
        /// </summary>
        public override IList GetPropertiesOrderForConditionalFormatting()
        {
            return new List<string>()
            {
                nameof(this.Fill)
            };
        }

        /// <summary>
        /// The three appearance properties are appended after whatever the base list holds, in the
        /// order Fill, BorderSize, BorderBrush.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var result = base.GetPropertiesForGrid(isDragging);

            result.Add(nameof(this.Fill));
            result.Add(nameof(this.BorderSize));
            result.Add(nameof(this.BorderBrush));

            return result;
        }

        public override void ToXaml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixEllipse");

            this.ToXamlWithoutShadowControl(writer);

            if (this.Fill != null)
            {
                // A gradient string goes into the attached SolidOrGradientSetting as "Fill:" plus
                // the string, while a plain colour is written straight to Fill; a null fill writes
                // neither.
                if (ColorHelper.IsGradientString(this.Fill))
                {
                    writer.WriteAttributeString("controls:ObdenixXaml.SolidOrGradientSetting", $"Fill:{this.Fill}");
                }
                else
                {
                    writer.WriteAttributeString(nameof(this.Fill), this.Fill);
                }
            }
            // Invariant culture keeps the decimal point, so a size of 1.5 is written as 1.5 and
            // not 1,5 under a comma-decimal locale.
            if (this.BorderSize >= 0)
                writer.WriteAttributeString("StrokeThickness", this.BorderSize.ToString(CultureInfo.InvariantCulture));

            // A null border colour leaves Stroke out entirely.
            if (this.BorderBrush != null)
                writer.WriteAttributeString(nameof(Shape.Stroke), this.BorderBrush);

            this.WriteEndElement(writer);
        }
    }
}
