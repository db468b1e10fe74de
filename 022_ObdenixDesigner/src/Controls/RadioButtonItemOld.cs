/*
 * Presents a PBRadioButtonOld on the design surface and keeps it in step with a RadioButtonInfoOld
 * model. Only checked state and text are copied into this control's dependency properties. Colors,
 * enabled state and font go straight to the inner control. A full refresh and a per-property
 * refresh share the same helpers, and the font registration made in UpdateStyle is released on
 * unload. Thumb double-clicks fit the size to the circle and text.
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
    /// Has no label padding or label position properties; layout of the label is left to the inner
    /// control's own defaults.
    /// </summary>
    [DebuggerDisplay("RadioButtonOld = {Text}")]
    internal class RadioButtonItemOld : FontBasedDesignerControl<PBRadioButtonOld, RadioButtonInfoOld>, IResizeAction
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="IsChecked"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked),
            typeof(bool),
            typeof(RadioButtonItemOld),
            new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(RadioButtonItemOld),
            new PropertyMetadata(string.Empty));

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
        #endregion Dependency Properties


        #region Overrides

        public override bool UseDefaultActionOnDrag { get { return false; } }
        #endregion Overrides


        #region Constructors

        static RadioButtonItemOld()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RadioButtonItemOld),
                new FrameworkPropertyMetadata(typeof(RadioButtonItemOld)));
        }

        public RadioButtonItemOld() : this(new RadioButtonInfoOld()) { }

        public RadioButtonItemOld(RadioButtonInfoOld model) : base(model) { }
        #endregion Constructors


        #region Methods
        /// <summary>
        /// Applies every model-driven setting after the base refresh, with font registration before
        /// colors and enabled state.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateBindingForIsChecked();
            UpdateBindingForText();
            UpdateStyle();
            UpdateColors();
            UpdateIsEnabled();
        }

        /// <summary>
        /// Names not matched here are handled only by the base refresh; the two color names share
        /// one handler because brushes are rebuilt from both.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            switch (propertyName)
            {
                case nameof(RadioButtonInfoOld.IsChecked):
                    UpdateBindingForIsChecked();
                    break;
                case nameof(RadioButtonInfoOld.Text):
                    UpdateBindingForText();
                    break;
                case nameof(RadioButtonInfoOld.Font):
                    UpdateStyle();
                    break;
                case nameof(RadioButtonInfoOld.PrimaryColor):
                case nameof(RadioButtonInfoOld.SecondaryColor):
                    UpdateColors();
                    break;
                case nameof(RadioButtonInfoOld.IsEnabled):
                    UpdateIsEnabled();
                    break;
            }
        }

        protected void UpdateBindingForIsChecked()
        {
            // Sets the checked state and then asks the containing designer to refresh this
            // control's display name.
            UpdateProperty(IsCheckedProperty, Model.IsChecked);            
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);
        }

        protected void UpdateBindingForText()
        {
            UpdateProperty(TextProperty, Model.Text);
        }

        protected void UpdateStyle()
        {
            this.RegisterControlWithFontChanges(nameof(RadioButtonInfoOld.Font), Model.Font, style => SetFontStyle(BaseControl, style));
        }

        /// <summary>
        /// Primary color feeds the checked fill and both borders; secondary color feeds both
        /// background states. Unparseable color strings make ColorConverter throw.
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
        /// The thumb is ignored and both dimensions are recomputed. Example: text 64×20 gives
        /// round(20/32×42 + 64)+1 = 91 wide and round(max(31, 20))+1 = 32 high; empty text gives a
        /// square of the current height.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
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
            // Only a style whose name equals the model's font reference is applied.
            if (style.Name == Model?.Font)
            {
                SetFontStyle(BaseControl, GetFontStyle(Model.Font));
            }
        }

        protected override void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Releases the font registration from UpdateStyle before the base unload runs.
            UnregisterControlWithFontChanges(Model.Font);

            base.OnUnloaded(sender, e);
        }

        public static ControlInfo CreateModel()
        {
            // Returns a fresh RadioButtonInfoOld as the base ControlInfo type.
            return new RadioButtonInfoOld();
        }
        #endregion Methods
    }
}
