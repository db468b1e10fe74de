/*
 * Extends Button with styling dependency properties, an icon given either as an image or as a XAML
 * fragment, and a drop shadow that follows ShadowDepth. OnApplyTemplate looks up named template
 * parts, sets TemplateApplied, then pushes the current IconXaml and ShadowDepth into those parts.
 * If those two properties change before the template exists, their callbacks skip the change, and
 * it is picked up at that point instead; later changes apply at once. The remaining properties are
 * only stored here and take effect through whatever the style binds them to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Obdenix.Controls.Helpers;

namespace Obdenix.Controls
{
    public class PBButton : Button, IIsTabable
    {
        /// <summary>
        /// Defaults to 2 on every corner; this class never reads it.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(PBButton),
                new PropertyMetadata(new CornerRadius(2)));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// The default of 0 means no shadow; the callback acts only after the template is applied.
        /// </summary>
        public static readonly DependencyProperty ShadowDepthProperty =
            DependencyProperty.Register("ShadowDepth", typeof(double), typeof(PBButton),
                new PropertyMetadata(0d, OnShadowDepthPropertyChanged));
        public double ShadowDepth
        {
            get => (double)GetValue(ShadowDepthProperty);
            set =>SetValue(ShadowDepthProperty, value);
        }

        private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBButton)d).OnShadowDepthChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnShadowDepthChanged(double oldValue, double newValue)
        {
            if (this.TemplateApplied)
            {
                this.UpdateShadowEffectOnBorder(newValue);
            }
        }

        /// <summary>
        /// Only stored here, unlike IconXaml, which this class turns into visual content itself.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", 
            typeof(ImageSource), 
            typeof(PBButton), 
            new PropertyMetadata(null));
        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty); 
            set => SetValue(IconProperty, value);
        }

        /// <summary>
        /// Holds a bare XAML fragment, such as a Path element, which UpdateIconXaml wraps, parses
        /// and places in IconBoxXamlChildren.
        /// </summary>
        public static readonly DependencyProperty IconXamlProperty = DependencyProperty.Register("IconXaml", 
            typeof(string), 
            typeof(PBButton), 
            new PropertyMetadata(null, OnIconXamlPropertyChanged));

        public string IconXaml
        {
            get => (string)GetValue(IconXamlProperty); 
            set => SetValue(IconXamlProperty, value);
        }

        private static void OnIconXamlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBButton)d).OnIconXamlChanged((string)e.OldValue, (string)e.NewValue);
        }
        protected virtual void OnIconXamlChanged(string oldValue, string newValue)
        {
            if (this.TemplateApplied)
            {
                this.UpdateIconXaml(newValue);
            }
        }

        /// <summary>
        /// Defaults to 45; this class does not read it, nor IconPosition or IconPadding below.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register("IconSize",
            typeof(double),
            typeof(PBButton),
            new PropertyMetadata(45d));
        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty,value);
        }

        public static readonly DependencyProperty IconPositionProperty = DependencyProperty.Register("IconPosition",
            typeof(IconPosition),
            typeof(PBButton),
            new PropertyMetadata(IconPosition.TextLeft));
        public IconPosition IconPosition
        {
            get => (IconPosition)GetValue(IconPositionProperty);
            set => SetValue(IconPositionProperty,value);
        }

        public static readonly DependencyProperty IconPaddingProperty = DependencyProperty.Register("IconPadding",
            typeof(Thickness),
            typeof(PBButton),
            new PropertyMetadata(new Thickness(0, 0, 0, 0)));
        public Thickness IconPadding
        {
            get => (Thickness)GetValue(IconPaddingProperty);
            set => SetValue(IconPaddingProperty,value);
        }

        /// <summary>
        /// Typed as Visibility and collapsed by default, so it can be bound straight to an
        /// element's Visibility.
        /// </summary>
        public static readonly DependencyProperty ExecutingProperty = DependencyProperty.Register("Executing", 
            typeof(Visibility), 
            typeof(PBButton), 
            new PropertyMetadata(Visibility.Collapsed));
        public Visibility Executing
        {
            get => (Visibility)GetValue(ExecutingProperty); 
            set => SetValue(ExecutingProperty, value);
        }
        
        /// <summary>
        /// This class reads none of the four Indicator properties.
        /// </summary>
        public static readonly DependencyProperty IndicatorHeightProperty = DependencyProperty.Register("IndicatorHeight",
            typeof(double), 
            typeof(PBButton), 
            new PropertyMetadata(6d));
        public double IndicatorHeight
        {
            get => (double)GetValue(IndicatorHeightProperty);
            set => SetValue(IndicatorHeightProperty, value);
        }

        public static readonly DependencyProperty IndicatorBrushProperty = DependencyProperty.Register("IndicatorBrush",
            typeof(Brush), typeof(PBButton),
            new PropertyMetadata(Brushes.BurlyWood));
        public Brush IndicatorBrush
        {
            get => (Brush)GetValue(IndicatorBrushProperty);
            set => SetValue(IndicatorBrushProperty, value);
        }

        public static readonly DependencyProperty IndicatorBackgroundBrushProperty = DependencyProperty.Register("IndicatorBackgroundBrush",
            typeof(Brush), typeof(PBButton),
            new PropertyMetadata(Brushes.LightGray));
        public Brush IndicatorBackgroundBrush
        {
            get => (Brush)GetValue(IndicatorBackgroundBrushProperty);
            set => SetValue(IndicatorBackgroundBrushProperty, value);
        }

        public static readonly DependencyProperty IndicatorOpacityProperty = DependencyProperty.Register("IndicatorOpacity",
            typeof(double), typeof(PBButton),
            new PropertyMetadata(0.7));
        public double IndicatorOpacity
        {
            get => (double)GetValue(IndicatorOpacityProperty);
            set => SetValue(IndicatorOpacityProperty, value);
        }

        public static readonly DependencyProperty AlignProperty = DependencyProperty.Register("Align",
            typeof(TextAlignment), typeof(PBButton),
            new PropertyMetadata(TextAlignment.Center));
        public TextAlignment Align
        {
            get => (TextAlignment)this.GetValue(AlignProperty);
            set => SetValue(AlignProperty, value);
        }

        /// <summary>
        /// While this is false the named parts are still null, which is why the change callbacks
        /// skip their updates.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        protected Border MainBorder { get; set; }
        protected Grid MainGrid { get; set; }
        protected Border IconBoxResource { get; set; }
        protected Border IconBoxXaml { get; set; }
        protected Grid IconBoxXamlChildren { get; set; }

        public PBButton()
        {
            // Makes WPF use the default style keyed by PBButton, which supplies the template that
            // holds the named parts.
            this.DefaultStyleKey = typeof(PBButton);
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The names must match the x:Name values in the template; each as cast yields null for
            // a part that is missing or of another type.
            this.MainBorder = this.GetTemplateChild("MainBorder") as Border;
            this.MainGrid = this.GetTemplateChild("MainGrid") as Grid;
            this.IconBoxResource = this.GetTemplateChild("IconBoxResource") as Border;
            this.IconBoxXaml = this.GetTemplateChild("IconBoxXaml") as Border;
            this.IconBoxXamlChildren = this.GetTemplateChild("IconBoxXamlChildren") as Grid;

            // Set before the two update calls, so later property changes go straight to the parts.
            this.TemplateApplied = true;
            this.UpdateIconXaml(this.IconXaml);
            this.UpdateShadowEffectOnBorder(this.ShadowDepth);
        }

        /// <summary>
        /// Holds the drop shadow taken off MainBorder when the depth fell to zero, so it can be put
        /// back later.
        /// </summary>
        private DropShadowEffect _effect;

        /// <summary>
        /// Example: the template border has a shadow and depth is 0 at apply time, so the shadow is
        /// saved and removed; depth 3 then finds no effect and restores the saved one; depth 5
        /// finds that effect and replaces it with a new one built for 5.
        /// </summary>
        protected virtual void UpdateShadowEffectOnBorder(double shadowDepth)
        {
            if (this.TemplateApplied)
            {
                if (MainBorder.Effect is DropShadowEffect dropShadowEffect)
                {
                    // The test reads the property while the helper gets the parameter; both
                    // callers pass the current property value.
                    if (ShadowDepth <= 0)
                    {
                        _effect = dropShadowEffect;
                        MainBorder.Effect = null;
                    }
                    else
                    {
                        MainBorder.Effect = DropShadowEffectHelper.CreateDropShadowEffect(shadowDepth);
                    }
                }
                else
                {
                    // With nothing saved, a positive depth leaves the border without an effect.
                    if (ShadowDepth > 0 && _effect != null)
                    {
                        MainBorder.Effect = _effect;
                    }
                }
            }
        }

        protected virtual void UpdateIconXaml(string iconXaml)
        {
            // Cleared first, so the old icon disappears even when the new string is empty or does
            // not parse.
            this.IconBoxXamlChildren.Children.Clear();

            if (string.IsNullOrEmpty(iconXaml))
            {
                return;
            }

            Viewbox viewBox = GetViewBoxFromString(iconXaml);
            if (viewBox != null)
            {
                this.IconBoxXamlChildren.Children.Add(viewBox);
            }
        }

        /// <summary>
        /// The wrapper declares the WPF presentation namespace as default, so a fragment such as a
        /// Path element parses without declaring it itself.
        /// </summary>
        private const string ViewBoxBefore = "<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">";
        private const string ViewBoxAfter = "</Viewbox>";

        private static Viewbox GetViewBoxFromString(string xaml)
        {
            // XamlReader.Parse builds the object tree, and the Viewbox then scales the fragment to
            // the space it is given.
            string viewBoxDefined = ViewBoxBefore + xaml + ViewBoxAfter;

            Viewbox result = null;
            try
            {
                result = (Viewbox)XamlReader.Parse(viewBoxDefined);
            }
            catch (Exception)
            {
                // A syntax error, or an unknown element or property, gives null instead of an
                // exception, and the icon grid stays empty.
                return null;
            }

            return result;
        }


        /// <summary>
        /// Returns the templated parent when it is a Control, else null, for example when the
        /// button is not inside any template.
        /// </summary>
        public Control GetTabControl()
        {
            return this.TemplatedParent as Control;
        }
    }
}
