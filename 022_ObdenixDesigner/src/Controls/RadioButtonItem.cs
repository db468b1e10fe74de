/*
 * Presents a PBRadioButton on the design surface and keeps it in step with a RadioButtonInfo
 * model. Checked state, text, label padding and label position are copied into this control's own
 * dependency properties. Colors, enabled state and font are set directly on the inner control.
 * UpdateVisual applies everything, and UpdateVisualOnModelChanged re-applies only what a named
 * property affects. Double-clicking any resize thumb fits the model's width and height to the
 * radio circle plus the measured text.
 */
using Obdenix.Controls;
using Obdenix.Controls.Helpers;
using Obdenix.Designer.DataModels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Each dependency property's metadata default (checked, empty text, 10 units of left label
    /// padding, label on the right) applies until the model's values are copied in.
    /// </summary>
    [DebuggerDisplay("RadioButton = {Text}")]
    internal class RadioButtonItem : FontBasedDesignerControl<PBRadioButton, RadioButtonInfo>, IResizeAction
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="IsChecked"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked),
            typeof(bool),
            typeof(RadioButtonItem),
            new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(RadioButtonItem),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the <see cref="LabelPadding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelPaddingProperty = DependencyProperty.Register(
            nameof(LabelPadding),
            typeof(Thickness),
            typeof(RadioButtonItem),
            new PropertyMetadata(new Thickness(10, 0, 0, 0))
        );

        /// <summary>
        /// Identifies the <see cref="LabelPosition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelPositionProperty = DependencyProperty.Register(
            nameof(LabelPosition),
            typeof(ControlLabelPlacement),
            typeof(RadioButtonItem),
            new PropertyMetadata(ControlLabelPlacement.Right)
        );

        /// <summary>
        /// Returns or sets checked state of the radio button.
        /// </summary>
        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// Returns or sets text that is shown on the radio button.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Returns or sets the distance between the border and its child object.
        /// </summary>
        public Thickness LabelPadding
        {
            get => (Thickness)GetValue(LabelPaddingProperty);
            set => SetValue(LabelPaddingProperty, value);
        }

        /// <summary>
        /// Returns or sets the position of the label relative to the radio button.
        /// </summary>
        public ControlLabelPlacement LabelPosition
        {
            get => (ControlLabelPlacement)GetValue(LabelPositionProperty);
            set => SetValue(LabelPositionProperty, value);
        }
        #endregion Dependency Properties


        #region Overrides

        public override bool UseDefaultActionOnDrag { get { return false; } }
        #endregion Overrides


        #region Constructors

        static RadioButtonItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RadioButtonItem),
                new FrameworkPropertyMetadata(typeof(RadioButtonItem)));
        }

        public RadioButtonItem() : this(new RadioButtonInfo()) { }

        public RadioButtonItem(RadioButtonInfo model) : base(model) { }
        #endregion Constructors


        #region Methods
        /// <summary>
        /// Label padding and position are assigned directly rather than through UpdateProperty, and
        /// the model's padding is converted to a WPF Thickness first.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateBindingForIsChecked();
            UpdateBindingForText();
            UpdateStyle();
            UpdateColors();
            UpdateIsEnabled();

            LabelPadding = Model.LabelPadding.ToThickness();
            LabelPosition = Model.LabelPosition;
        }

        /// <summary>
        /// Both color names share one handler because UpdateColors rebuilds every circle brush from
        /// both colors at once.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            switch (propertyName)
            {
                case nameof(RadioButtonInfo.IsChecked):
                    UpdateBindingForIsChecked();
                    break;
                case nameof(RadioButtonInfo.Text):
                    UpdateBindingForText();
                    break;
                case nameof(RadioButtonInfo.Font):                
                    UpdateStyle();
                    break;
                case nameof(RadioButtonInfo.PrimaryColor):
                case nameof(RadioButtonInfo.SecondaryColor):
                    UpdateColors();
                    break;
                case nameof(RadioButtonInfo.IsEnabled):
                    UpdateIsEnabled();
                    break;
                case nameof(RadioButtonInfo.LabelPadding):
                    LabelPadding = Model.LabelPadding.ToThickness();
                    break;
                case nameof(RadioButtonInfo.LabelPosition):
                    LabelPosition = Model.LabelPosition;
                    break;

            }
        }

        protected void UpdateBindingForIsChecked()
        {
            // Each checked-state update is followed by asking the containing designer to refresh
            // this control's display name.
            UpdateProperty(IsCheckedProperty, Model.IsChecked);            
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);
        }

        protected void UpdateBindingForText()
        {
            UpdateProperty(TextProperty, Model.Text);
        }

        protected void UpdateStyle()
        {
            this.RegisterControlWithFontChanges(nameof(RadioButtonInfo.Font), Model.Font, style => SetFontStyle(BaseControl, style));
        }

        /// <summary>
        /// The primary color drives the checked fill and both border brushes, and the secondary
        /// color drives the background in both states. A new brush is built for each property, and
        /// a color string ColorConverter cannot parse throws.
        /// </summary>
        protected void UpdateColors()
        {
            BaseControl.CircleColorChecked = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(Model.PrimaryColor));
            BaseControl.CircleBorderBrush = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(Model.PrimaryColor));
            BaseControl.CircleBorderBrushChecked = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(Model.PrimaryColor));
            BaseControl.CircleBackgroundColor = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(Model.SecondaryColor));
            BaseControl.CircleBackgroundColorChecked = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(Model.SecondaryColor));
        }

        protected void UpdateIsEnabled()
        {
            BaseControl.IsEnabled = Model.IsEnabled;
        }

        /// <summary>
        /// Sizes both dimensions whatever thumb was used. Empty text (zero width) makes a square of
        /// the current rendered height. Otherwise the circle width is scaled by text height.
        /// Example: text 50×16 gives round(16/32×42 + 50)+1 = 72 wide and round(max(31, 16))+1 = 32
        /// high.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            // Measures the Text dependency property using the inner control's font settings.
            var size = Obdenix.Controls.Helpers.TextSizeHelper.Calculate(
                this.Text,
                this.BaseControl.FontFamily,
                BaseControl.FontStyle,
                BaseControl.FontWeight,
                BaseControl.FontSize);

            if (size.Width == 0)
            {
                Model.Width = Model.Height = this.BaseControl.ActualHeight;
            }
            else
            {
                var circleSize = 32d;
                var circleSpace = 10d;
                Model.Width = Math.Round((size.Height / circleSize) * (circleSize + circleSpace) + size.Width) + 1;
                Model.Height = Math.Round(Math.Max(circleSize - 1, size.Height)) + 1;
            }

            UpdateBounds();
        }

        public override void UpdateFont(StyleInfo style)
        {
            // Applies the style only when its name matches the model's font reference.
            if (style.Name == Model?.Font)
            {
                SetFontStyle(BaseControl, GetFontStyle(Model.Font));
            }
        }

        protected override void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pairs with the registration in UpdateStyle so an unloaded control stops receiving
            // font changes.
            UnregisterControlWithFontChanges(Model.Font);

            base.OnUnloaded(sender, e);
        }

        public static ControlInfo CreateModel()
        {
            // Gives callers a fresh model typed as the base ControlInfo.
            return new RadioButtonInfo();
        }
        #endregion Methods
    }
}
