/*
 * Shows a PBCheckBox on the designer surface, driven by a CheckBoxInfo model. The checked state,
 * text, label padding, label position and corner radius are held as dependency properties on the
 * item. UpdateVisual sets all of them, and UpdateVisualOnModelChanged refreshes one property by
 * name. The model's IsChecked and Text strings are either turned into bindings by
 * ContainingDesigner or applied as literal values. As an IResizeAction, a double-click on a resize
 * thumb sets the model's size from the measured text, and font registration follows the same
 * register, update and unregister cycle as the other font-based items.
 */
namespace Obdenix.Designer.Controls
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Data;
    using Obdenix.Designer.DataModels;
    using Obdenix.Controls;

    [DebuggerDisplay("CheckBox = {Text}")]
    internal class CheckBoxItem : FontBasedDesignerControl<PBCheckBox, CheckBoxInfo>, IResizeAction
    {
        /// <summary>
        /// Checked state shown by the item; it defaults to true until UpdateBindingForIsChecked
        /// binds it or sets it.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty LabelPaddingProperty;
        public static readonly DependencyProperty LabelPositionProperty;
        public static readonly DependencyProperty CornerRadiusProperty;

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }

            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        public Thickness LabelPadding
        {
            get
            {
                return (Thickness)GetValue(LabelPaddingProperty);
            }

            set
            {
                SetValue(LabelPaddingProperty, value);
            }
        }

        public Obdenix.Controls.ControlLabelPlacement LabelPosition
        {
            get
            {
                return (Obdenix.Controls.ControlLabelPlacement)GetValue(LabelPositionProperty);
            }

            set
            {
                SetValue(LabelPositionProperty, value);
            }
        }

        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }

            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        public override bool UseDefaultActionOnDrag
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Registers the item's properties with these defaults: checked, empty text, a 10-unit left
        /// label padding, label on the right and square corners. DefaultStyleKey is also pointed at
        /// this type.
        /// </summary>
        static CheckBoxItem()
        {
            IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckBoxItem), new PropertyMetadata(true));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CheckBoxItem), new PropertyMetadata(string.Empty));
            LabelPaddingProperty = DependencyProperty.Register("LabelPadding", typeof(Thickness), typeof(CheckBoxItem), new PropertyMetadata(new Thickness(10, 0, 0, 0)));
            LabelPositionProperty = DependencyProperty.Register("LabelPosition", typeof(Obdenix.Controls.ControlLabelPlacement), typeof(CheckBoxItem), new PropertyMetadata(ControlLabelPlacement.Right));
            CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CheckBoxItem), new PropertyMetadata(new CornerRadius(0)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckBoxItem), new FrameworkPropertyMetadata(typeof(CheckBoxItem)));
        }

        public CheckBoxItem()
            : this(new CheckBoxInfo())
        {
        }

        public CheckBoxItem(CheckBoxInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// Full refresh. Properties that need no binding or parsing (corner radius, label padding,
        /// label position) are copied directly from the model.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateBindingForIsChecked();
            this.CornerRadius = Model.CornerRadius;
            UpdateBindingForText();
            UpdateStyle();
            UpdateColors();
            UpdateIsEnabled();
            this.LabelPadding = Model.LabelPadding.ToThickness();
            this.LabelPosition = Model.LabelPosition;
        }

        /// <summary>
        /// Incremental refresh by model property name. PrimaryColor and SecondaryColor share
        /// UpdateColors because that method rebuilds all four brushes. Unlisted names do nothing
        /// here.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            if (propertyName == "IsChecked")
            {
                UpdateBindingForIsChecked();
            }
            else if (propertyName == "Text")
            {
                UpdateBindingForText();
            }
            else if (propertyName == "Font")
            {
                UpdateStyle();
            }
            else if ((propertyName == "PrimaryColor") || (propertyName == "SecondaryColor"))
            {
                UpdateColors();
            }
            else if (propertyName == "IsEnabled")
            {
                UpdateIsEnabled();
            }
            else if (propertyName == "LabelPadding")
            {
                this.LabelPadding = Model.LabelPadding.ToThickness();
            }
            else if (propertyName == "LabelPosition")
            {
                this.LabelPosition = Model.LabelPosition;
            }
            else if (propertyName == "CornerRadius")
            {
                this.CornerRadius = Model.CornerRadius;
            }
        }

        /// <summary>
        /// Model.IsChecked is a string: either a binding expression that GetBinding resolves, or a
        /// literal value. Any existing binding is cleared before a new one is set.
        /// </summary>
        protected void UpdateBindingForIsChecked()
        {
            UpdateProperty(IsCheckedProperty, Model.IsChecked);
            var isChecked = Model.IsChecked;
            if (BindingOperations.IsDataBound(this, IsCheckedProperty))
            {
                BindingOperations.ClearBinding(this, IsCheckedProperty);
            }

            if (isChecked != null)
            {
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                var binding = ContainingDesigner.GetBinding(isChecked, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (binding != null)
                {
                    SetBinding(IsCheckedProperty, binding);
                    return;
                }
            }
            // Without a binding, only the exact string "True" means checked. "true", "False", "1"
            // and null all leave the box unchecked.
            IsChecked = isChecked == "True";
        }

        /// <summary>
        /// Uses the same bind-or-assign path as the checked state but does not raise the
        /// display-name event. Null text is assigned as null.
        /// </summary>
        protected void UpdateBindingForText()
        {
            string text = Model.Text;
            if (BindingOperations.IsDataBound(this, TextProperty))
            {
                BindingOperations.ClearBinding(this, TextProperty);
            }

            if (text != null)
            {
                var binding = ContainingDesigner.GetBinding(text, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (binding != null)
                {
                    SetBinding(TextProperty, binding);
                    return;
                }
            }
            Text = text;
        }

        protected void UpdateStyle()
        {
            RegisterControlWithFontChanges(nameof(Model.Font), Model.Font, style => SetFontStyle(BaseControl, style));
        }

        /// <summary>
        /// PrimaryColor fills the checked square and the border, and SecondaryColor fills the
        /// unchecked square and the checkmark. Each string is parsed by WPF's ColorConverter into a
        /// new SolidColorBrush.
        /// </summary>
        protected void UpdateColors()
        {
            BaseControl.SquareColorChecked = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.PrimaryColor));
            BaseControl.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.PrimaryColor));
            BaseControl.SquareColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.SecondaryColor));
            BaseControl.CheckmarkColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.SecondaryColor));
        }

        protected void UpdateIsEnabled()
        {
            BaseControl.IsEnabled = Model.IsEnabled;
        }

        /// <summary>
        /// Corner thumbs resize both dimensions, side thumbs only the width, and top and bottom
        /// thumbs only the height. Any other thumb changes nothing.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            var updateWidth = false;
            var updateHeight = false;
            if ((thumb == ResizeThumbs.TopLeft) || (thumb == ResizeThumbs.TopRight) ||
                (thumb == ResizeThumbs.BottomLeft) || (thumb == ResizeThumbs.BottomRight))
            {
                updateWidth = updateHeight = true;
            }
            else if ((thumb == ResizeThumbs.CenterLeft) || (thumb == ResizeThumbs.CenterRight))
            {
                updateWidth = true;
            }
            else if ((thumb == ResizeThumbs.TopCenter) || (thumb == ResizeThumbs.BottomCenter))
            {
                updateHeight = true;
            }

            if (updateWidth || updateHeight)
            {
                // The text is measured with the wrapped control's current font family, style,
                // weight and size.
                var textSize = Obdenix.Controls.Helpers.TextSizeHelper.Calculate(Text, BaseControl.FontFamily, this.BaseControl.FontStyle, this.BaseControl.FontWeight, this.BaseControl.FontSize);
                if (updateWidth)
                {
                    // For example, text measuring 52.3 by 15.6 gives a width of round(67.9) + 1 =
                    // 69 and a height of round(15.6) + 1 = 17.
                    Model.Width = Math.Round(textSize.Width + textSize.Height) + 1;
                }

                if (updateHeight)
                {
                    Model.Height = Math.Round(textSize.Height) + 1;
                }

                // Called after the model size changes so the item's bounds match the new Width and
                // Height.
                UpdateBounds();
            }
        }

        /// <summary>
        /// Reapplies the font only when the changed style's name matches the model's Font, and
        /// looks the style up again by that name.
        /// </summary>
        public override void UpdateFont(Obdenix.Designer.DataModels.StyleInfo style)
        {
            var styleInfo = this.Model;
            string name = styleInfo != null ? styleInfo.Font : null;
            if (style.Name == name)
            {
                var styleInfo2 = this.Model;
                SetFontStyle(this.BaseControl, GetFontStyle(styleInfo2 != null ? styleInfo2.Font : null));
            }
        }

        protected override void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The registration is keyed by the font name, so it is removed before the base class
            // handles the unload.
            UnregisterControlWithFontChanges(Model.Font);
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Factory that returns a new CheckBoxInfo typed as ControlInfo.
        /// </summary>
        public static Obdenix.Designer.DataModels.ControlInfo CreateModel()
        {
            return new CheckBoxInfo();
        }
    }
}
