/*
 * Shows a PBCheckBoxOld on the designer surface, driven by a CheckBoxInfoOld model. Only the
 * checked state and the text are held as dependency properties on the item, while colors, font and
 * enabled state are pushed to the wrapped control. UpdateVisual applies everything, and
 * UpdateVisualOnModelChanged refreshes one part by property name. A double-click on a resize thumb
 * sizes the model to the measured text, and the font registration is removed when the item
 * unloads.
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

    [DebuggerDisplay("CheckBoxOld = {Text}")]
    internal class CheckBoxItemOld : FontBasedDesignerControl<PBCheckBoxOld, CheckBoxInfoOld>, IResizeAction
    {
        /// <summary>
        /// Defaults to true. It is set as a literal or bound, depending on what ContainingDesigner
        /// makes of the model string.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty;
        public static readonly DependencyProperty TextProperty;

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

        public override bool UseDefaultActionOnDrag
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Registers the checked state (default true) and the text (default empty), and keys the
        /// default style to this type.
        /// </summary>
        static CheckBoxItemOld()
        {
            IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckBoxItemOld), new PropertyMetadata(true));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CheckBoxItemOld), new PropertyMetadata(string.Empty));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckBoxItemOld), new FrameworkPropertyMetadata(typeof(CheckBoxItemOld)));
        }

        public CheckBoxItemOld()
            : this(new CheckBoxInfoOld())
        {
        }

        public CheckBoxItemOld(CheckBoxInfoOld model)
            : base(model)
        {
        }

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
        /// Both color names go to UpdateColors because it rebuilds all four brushes together.
        /// Unlisted names do nothing here.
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
        }

        /// <summary>
        /// Any old binding is cleared before the model string is resolved. A string that GetBinding
        /// turns into a binding is bound; otherwise only the exact "True" checks the box, so "true"
        /// or null leave it unchecked.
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
            IsChecked = isChecked == "True";
        }

        /// <summary>
        /// Binds the text when the model string resolves to a binding, and otherwise assigns it
        /// directly, null included; no display-name event is raised.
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
        /// PrimaryColor colors the checked square and the border, and SecondaryColor colors the
        /// unchecked square and the checkmark.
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
        /// Corner thumbs fit both dimensions, side thumbs the width and top or bottom thumbs the
        /// height. The width adds the text height to the text width, so 40.2 by 14.7 becomes
        /// round(54.9) + 1 = 56 wide and round(14.7) + 1 = 16 high.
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
                var textSize = Obdenix.Controls.Helpers.TextSizeHelper.Calculate(Text, BaseControl.FontFamily, this.BaseControl.FontStyle, this.BaseControl.FontWeight, this.BaseControl.FontSize);
                if (updateWidth)
                {
                    Model.Width = Math.Round(textSize.Width + textSize.Height) + 1;
                }

                if (updateHeight)
                {
                    Model.Height = Math.Round(textSize.Height) + 1;
                }

                // Applies the new model size to the item's bounds.
                UpdateBounds();
            }
        }

        /// <summary>
        /// Reloads the font only when the changed style's name equals the model's Font.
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
            UnregisterControlWithFontChanges(Model.Font);
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Factory that returns an empty CheckBoxInfoOld typed as ControlInfo.
        /// </summary>
        public static Obdenix.Designer.DataModels.ControlInfo CreateModel()
        {
            return new CheckBoxInfoOld();
        }
    }
}
