/*
 * Models a rectangle control with a background, border color, uniform border thickness and corner
 * radius, all seeded from the theme's rectangle defaults. Cloning starts from a new instance and
 * then copies the border and corner values onto it. The grid list adds these values alongside
 * shared title, shadow and tap-event entries. ToXaml writes the base attributes, then the border
 * thickness under the StrokeThickness name, the border color when set, the script binder output
 * and finally the corner radius.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Windows;
using System.Xml;

using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Rectangle")]
    [LocalizedDisplayName("_General_Rectangle")]
    [DisplayIcon("pb_control_rectangle")]
    [AssociatedMock(typeof(RectangleMock))]
    [AssociatedVisual(typeof(RectangleItem))]
    [AssociatedEvent("Tapped", typeof(RoutedEventArgsMock))]
    [PbControlEditor(typeof(RectangleInfoEditor), typeof(MultipleRectangleInfoEditor))]
    internal class RectangleInfo : ShapeInfo
    {
        private string _background;

        private Thickness _borderSize;

        private string _borderBrush;

        private CornerRadius _cornerRadius;

        #region Properties

        [Display(Name = "_General_BackgroundColor", GroupName = "_General_Appearance", Order = 15, ResourceType = typeof(Resources))]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public override string Background
        {
            get => _background;
            // Null is stored as an empty string, so Background is never null after an assignment.
            set => SetProperty(value ?? string.Empty, ref _background);
        }

        [Display(Name = "_General_BorderColor", GroupName = "_General_Appearance", Order = 30, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string BorderBrush
        {
            get => _borderBrush;
            set => SetProperty(value, ref _borderBrush);
        }

        [Display(Name = "_General_BorderSize", GroupName = "_General_Appearance", Order = 31, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty(typeof(ConditionThicknessEditor), "StrokeThickness")]
        [CopyableStyle]
        public System.Windows.Thickness BorderSize
        {
            get => _borderSize;
            set => SetProperty(value, ref _borderSize);
        }        

        [Display(Name = "RectangleInfo_BorderRadius", GroupName = "_General_Appearance", Order = 32, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty(typeof(ConditionCornerRadiusEditor))]
        [CopyableStyle]
        public CornerRadius CornerRadius
        {
            get => _cornerRadius;
            set => SetProperty(value, ref _cornerRadius);
        }

        #endregion

        public RectangleInfo()
        {
            Background = PackageThemeService.Rectangle.BackgroundColor;
            // The theme gives a single border size, which is expanded into a uniform Thickness; a
            // size of 2 gives 2 on all four sides.
            BorderSize = new Thickness((double)PackageThemeService.Rectangle.BorderSize);
            BorderBrush = PackageThemeService.Rectangle.BorderColor;
            Width = 100.0;
            Height = 100.0;
            // Likewise, a single theme radius becomes the same radius on all four corners.
            CornerRadius = new CornerRadius((double)PackageThemeService.Rectangle.BorderRadius);
            Margin = new ThicknessInfo(10.0, 10.0);
        }

        protected override object CloneOverride()
        {
            return new RectangleInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Background is not among the values copied in this block.
            return base.CloneProperties(clone.As<RectangleInfo>(c =>
            {
                c.BorderSize = BorderSize;
                c.BorderBrush = BorderBrush;
                c.CornerRadius = CornerRadius;
            }));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            properties.Add("BorderSize");
            properties.Add("BorderBrush");
            properties.Add("CornerRadius");
            properties.Add("ShadowDepth");
            properties.Add("Background");
            properties.Add("Title");
            properties.Add("Subtitle");
            // TappedEvent corresponds to the Tapped event declared on the class.
            properties.Add("TappedEvent");

            return properties;
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixRectangle");

            // Base attributes go inside the element opened just above, before any
            // rectangle-specific attributes.
            base.ToXaml(writer);

            var scriptBinder = new ScriptBinder();

            // BorderSize is emitted under the StrokeThickness attribute name.
            writer.WriteAttributeString("StrokeThickness", BorderSize.ToString());

            // Only a null color is skipped; an empty string is still written.
            if (BorderBrush != null)
                writer.WriteAttributeString(nameof(BorderBrush), BorderBrush);

            // The binder is passed in with no bindings added by this class.
            ToXaml(writer, scriptBinder);

            writer.WriteAttributeString(nameof(CornerRadius), CornerRadius.ToString());

            WriteEndElement(writer);
        }
    }
}
