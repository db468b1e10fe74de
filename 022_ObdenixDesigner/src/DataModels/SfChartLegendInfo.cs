#nullable enable

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Legend settings for the chart; a single IconSize value drives both the icon width and
    /// height.
    /// </summary>
    [AssociatedChartIcon("pb_icon_function")]
    [PbChartEditor(typeof(LegendInfoEditor))]
    internal class SfChartLegendInfo : InfoObject
    {
        private bool _showLegend;
        private string _font;
        private double _iconWidth;
        private double _iconHeight;
        private double _iconSize;
        private string _background;
        private double _margin;
        private double _cornerRadius;
        private string _borderBrush;
        private double _borderThickness;

        /// <summary>
        /// Gets or sets a value indicating whether [show legend].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show legend]; otherwise, <c>false</c>.
        /// </value>
        [Display(Name = "SfChartLegendInfo_ShowLegend", Order = 0, GroupName = "_General_Legend", ResourceType = typeof(Resources))]
        public virtual bool ShowLegend
        {
            get { return _showLegend; }
            set { SetProperty(value, ref _showLegend, nameof(ShowLegend)); }
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>
        /// The font.
        /// </value>
        [Display(Name = "_General_Font", Order = 1, ResourceType = typeof(Resources))]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        public string Font
        {
            get { return _font; }
            set { SetProperty(value, ref _font, nameof(Font)); }
        }
        
        /// <summary>
        /// Gets or sets the width of the icon.
        /// </summary>
        /// <value>
        /// The width of the icon.
        /// </value>
        [Display(Name = "SfChartLegendInfo_IconWidth", Order = 2, ResourceType = typeof(Resources))]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double IconWidth
        {
            get { return _iconWidth; }
            // Setting the width goes through IconSize, so the height and size change to the same
            // value; the read of IconSize before it has no effect on the result.
            set
            {
                _ = this.IconSize;
                this.IconSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the icon.
        /// </summary>
        /// <value>
        /// The height of the icon.
        /// </value>
        [Display(Name = "SfChartLegendInfo_IconHeight", Order = 3, ResourceType = typeof(Resources))]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double IconHeight
        {
            get { return _iconHeight; }
            // Like IconWidth, this sets all three icon values, so width and height can never be
            // stored apart.
            set
            {
                _ = this.IconSize;
                this.IconSize = value;
            }
        }
        /// <summary>
        /// Gets or sets the size of the icon.
        /// </summary>
        /// <value>
        /// The size of the icon.
        /// </value>
        [Display(Name = "SfChartLegendInfo_IconSize", Order = 3, ResourceType = typeof(Resources))]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double IconSize
        {
            get { return _iconSize; }
            set
            {
                // All three backing fields get the same value, each raising its own change
                // notification; setting 30 gives width, height and size 30.
                SetProperty(value, ref _iconHeight, nameof(IconHeight));
                SetProperty(value, ref _iconWidth, nameof(IconWidth));
                SetProperty(value, ref _iconSize, nameof(IconSize));
            }
        }
        
        /// <summary>
        /// Gets or sets the background.
        /// </summary>
        /// <value>
        /// The background.
        /// </value>
        [Display(Name = "_General_Background", Order = 5, ResourceType = typeof(Resources))]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor(null, null)]
        public string Background
        {
            get => _background; 
            set => SetProperty(value, ref _background, nameof(Background));
        }

        /// <summary>
        /// Gets or sets the margin.
        /// </summary>
        /// <value>
        /// The margin.
        /// </value>
        [Display(Name = "SfChartLegendInfo_Margin", Order = 4, ResourceType = typeof(Resources))]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double Margin
        {
            get { return _margin; }
            set { SetProperty(value, ref _margin, nameof(Margin)); }
        }
        
        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        /// <value>
        /// The corner radius.
        /// </value>
        [Display(Name = "_General_CornerRadius", Order = 6, ResourceType = typeof(Resources))]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double CornerRadius
        {
            get { return _cornerRadius; }
            set { SetProperty(value, ref _cornerRadius, nameof(CornerRadius)); }
        }
        /// <summary>
        /// Gets or sets the border brush.
        /// </summary>
        /// <value>
        /// The border brush.
        /// </value>
        [Display(Name = "_General_BorderColor", Order = 8, ResourceType = typeof(Resources))]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor(null, null)]
        public string BorderBrush
        {
            get { return _borderBrush; }
            set { SetProperty(value, ref _borderBrush, nameof(BorderBrush)); }
        }

        /// <summary>
        /// Gets or sets the border thickness.
        /// </summary>
        /// <value>
        /// The border thickness.
        /// </value>
        [Display(Name = "_General_BorderSize", Order = 7, ResourceType = typeof(Resources))]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double BorderThickness
        {
            get { return _borderThickness; }
            set { SetProperty(value, ref _borderThickness, nameof(BorderThickness)); }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SfChartLegendInfo" /> class.
        /// </summary>
        public SfChartLegendInfo()
        {
            this.ShowLegend = false;
            this.Font = DefaultFonts.Small;
            this.IconWidth = 20;
            this.IconHeight = 20;
            // The three assignments all store 20; only the last one matters, since each one sets
            // all three fields.
            this.IconSize = 20;
            this.Background = "Transparent";
            this.Margin = 10;
            this.CornerRadius = 0;
            this.BorderBrush = "Black";
            this.BorderThickness = 0;
            
            SetUnchanged();
        }
        
        /// <summary>
        /// Displays the value.
        /// </summary>
        /// <returns>The value</returns>
        public override string ToString()
        {
            // An empty display string keeps the property grid from showing the type name for this
            // nested object.
            return string.Empty;
        }

        /// <summary>
        /// Creates a clear and new copy of this class.
        /// </summary>
        /// <returns>The InfoObject.</returns>
        protected override object CloneOverride()
        {
            return new SfChartLegendInfo();
        }

        /// <summary>
        /// Clones the properties.
        /// </summary>
        /// <param name="clone">The clone.</param>
        /// <returns>The InfoObject</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartLegendInfo>(c =>
            {
                c.ShowLegend = this.ShowLegend;
                c.Font = this.Font;
                c.IconWidth = this.IconWidth;
                c.IconHeight = this.IconHeight;
                // Since each icon setter overwrites all three fields, the clone ends with the
                // IconSize value for width, height and size.
                c.IconSize = this.IconSize;
                c.Background = this.Background;
                c.Margin = this.Margin;
                c.CornerRadius = this.CornerRadius;
                c.BorderBrush = this.BorderBrush;
                c.BorderThickness = this.BorderThickness;
            }));
        }

        #region Validation

        /// <summary>
        /// Validates the specified messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            // Icon sizes and margin must be greater than zero, while corner radius and border
            // thickness may be zero; negative values are errors.
            if (this.IconWidth <= 0)
                messages.AddError(ResourcesHelper.GetValue("SfChartLegendInfo_IconWidthPropertyIsNotValid_"));
            
            if (this.IconHeight <= 0)
                messages.AddError(ResourcesHelper.GetValue("SfChartLegendInfo_IconHeightPropertyIsNotValid_"));
            
            if (this.IconSize <= 0)
                messages.AddError(ResourcesHelper.GetValue("SfChartLegendInfo_IconSizePropertyIsNotValid_"));
            
            if (this.CornerRadius < 0)
                messages.AddError(ResourcesHelper.GetValue("SfChartLegendInfo_CornerRadiusPropertyIsNotValid_"));
            
            if (this.Margin <= 0)
                messages.AddError(ResourcesHelper.GetValue("SfChartLegendInfo_MarginPropertyIsNotValid_"));

            if (this.BorderThickness < 0)
                messages.AddError(ResourcesHelper.GetValue("SfChartLegendInfo_BorderThicknessPropertyIsNotValid_"));
        }

        #endregion

        #region Method

        /// <summary>
        /// Determines whether the specified style element is in use.
        /// </summary>
        /// <param name="style">The style element.</param>
        /// <returns>
        ///   <c>true</c> if the specified element is in use; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsStyleElementUsed(StyleInfo style)
        {
            if (string.Equals(Font, style.Name))
                return true;

            return false;
        }
        
        /// <summary>
        /// Updates all style name references after the style name is changed.
        /// </summary>
        /// <param name="oldName">The old style name.</param>
        /// <param name="newName">The new style name.</param>
        public virtual void UpdateStyleReferences(string oldName, string newName)
        {
            Font = BindingHelper.UpdateStyleName(Font, oldName, newName);
        }

        /// <summary>
        /// Creates the xaml code for the InfoObject.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public virtual void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("SfChart:SfChart.Legend");
            writer.WriteStartElement("SfChart:ChartLegend");
           
            
            if (!Background.IsNullOrWhiteSpace())
                writer.WriteAttributeString("Background", this.Background);
            
            if (!this.Font.IsNullOrWhiteSpace())
            {
                var style = ObjectContext.Get<PackageInfo>().Styles[this.Font];
                style?.ToXamlAttributes(writer, "Foreground", "FontFamily", "FontSize", "FontStyle", "FontWeight");
            }
            
            // Zero or negative numeric values write no attribute, so the chart control's defaults
            // apply; numbers use invariant culture so a decimal point, not a comma, reaches the
            // markup.
            if (IconWidth > 0)
                writer.WriteAttributeString("IconWidth", IconWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (IconHeight > 0)
                writer.WriteAttributeString("IconHeight", IconHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
            
            if (Margin > 0)
                writer.WriteAttributeString("Margin", Margin.ToString(System.Globalization.CultureInfo.InvariantCulture));
            
            if (CornerRadius > 0)
                writer.WriteAttributeString("CornerRadius", CornerRadius.ToString(System.Globalization.CultureInfo.InvariantCulture));
            
            if (!BorderBrush.IsNullOrWhiteSpace())
                writer.WriteAttributeString("BorderBrush", this.BorderBrush);
            
            if (BorderThickness > 0)
                writer.WriteAttributeString("BorderThickness", BorderThickness.ToString(System.Globalization.CultureInfo.InvariantCulture));
            
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        #endregion
    }
}
