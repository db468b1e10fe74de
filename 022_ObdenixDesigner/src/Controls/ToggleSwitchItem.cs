/*
 * Keeps a PBToggleSwitch on the design surface in step with a ToggleSwitchInfo model. UpdateVisual
 * pushes every model value into the control and the item's own dependency properties at once.
 * UpdateVisualOnModelChanged routes one changed property name to the single updater that handles
 * it, so each updater has to give the same result whether it runs alone or as part of the full
 * refresh. IsOn takes either a binding expression resolved through the containing designer or a
 * literal. The font is registered for change notifications in UpdateStyle and unregistered on
 * unload. Double-clicking a resize thumb recomputes the model's width, height or both from the
 * switch box and a 44 by 20 base proportion.
 */
using Obdenix.Controls;
using Obdenix.Designer.DataModels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace Obdenix.Designer.Controls
{
    [DebuggerDisplay("ToggleSwitch = {OnContent} / {OffContent}")]

    internal class ToggleSwitchItem : FontBasedDesignerControl<PBToggleSwitch, ToggleSwitchInfo>, IResizeAction
    {
        /// <summary>
        /// Defaults to true until UpdateBindingForIsOn replaces it with the model's literal or a
        /// binding.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(ToggleSwitchItem), new PropertyMetadata(true));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ToggleSwitchItem), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ToggleSwitchItem), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty OnContentProperty = DependencyProperty.Register("OnContent", typeof(string), typeof(ToggleSwitchItem), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty OffContentProperty = DependencyProperty.Register("OffContent", typeof(string), typeof(ToggleSwitchItem), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Defaults to 10 on the left only; UpdateVisual overwrites it from Model.LabelPadding.
        /// </summary>
        public static readonly DependencyProperty LabelPaddingProperty = DependencyProperty.Register("LabelPadding", typeof(Thickness), typeof(ToggleSwitchItem), new PropertyMetadata(new Thickness(10,0,0,0)));
        public static readonly DependencyProperty LabelPositionProperty = DependencyProperty.Register("LabelPosition", typeof(ControlLabelPlacement), typeof(ToggleSwitchItem), new PropertyMetadata(ControlLabelPlacement.Left));
        
        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string OnContent
        {
            get => (string)GetValue(OnContentProperty);
            set => SetValue(OnContentProperty, value);
        }

        public string OffContent
        {
            get => (string)GetValue(OffContentProperty);
            set => SetValue(OffContentProperty, value);
        }

        public Thickness LabelPadding
        {
            get => (Thickness)GetValue(LabelPaddingProperty);
            set { SetValue(LabelPaddingProperty, value); }
        }

        public ControlLabelPlacement LabelPosition
        {
            get => (ControlLabelPlacement)GetValue(LabelPositionProperty);
            set => SetValue(LabelPositionProperty, value);
        }

        public override bool UseDefaultActionOnDrag => false;


        static ToggleSwitchItem()
        {
            // Makes WPF look up this item's template from a style keyed by the ToggleSwitchItem
            // type instead of the base class's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitchItem), new FrameworkPropertyMetadata(typeof(ToggleSwitchItem)));
        }

        public ToggleSwitchItem() : this(new ToggleSwitchInfo())
        {
        }

        public ToggleSwitchItem(ToggleSwitchInfo model) : base(model)
        {
        }


        /// <summary>
        /// Full refresh: runs every updater after the base refresh, then copies the label padding
        /// and position onto the item itself rather than onto BaseControl.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateBindingForIsOn();
            UpdateBindingForText();
            UpdateBindingForHeader();
            UpdateStyle();
            UpdateRadius();
            UpdateColors();
            UpdateIsEnabled();
            UpdateBorder();

            LabelPadding = Model.LabelPadding.ToThickness();
            LabelPosition = Model.LabelPosition;
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            // Names not listed here are handled only by the base call above. The Font case
            // registers the font again through UpdateStyle.
            switch (propertyName)
            {
                case nameof(ToggleSwitchInfo.IsOn):
                    UpdateBindingForIsOn();
                    break;
                case nameof(ToggleSwitchInfo.Header):
                    UpdateBindingForHeader();
                    break;
                case nameof(ToggleSwitchInfo.Text):
                    UpdateBindingForText();
                    break;
                case nameof(ToggleSwitchInfo.Font):
                    UpdateStyle();
                    break;
                case nameof(ToggleSwitchInfo.Radius):
                    UpdateRadius();
                    break;
                case nameof(ToggleSwitchInfo.DotColor):
                // These three names share one updater because UpdateColors rebuilds the dot and
                // both background brushes together.
                case nameof(ToggleSwitchInfo.OnBackgroundBrush):
                case nameof(ToggleSwitchInfo.OffBackgroundBrush):
                    UpdateColors();
                    break;
                case nameof(ToggleSwitchInfo.BorderBrush):
                case nameof(ToggleSwitchInfo.BorderThickness):
                    UpdateBorder();
                    break;
                case nameof(ToggleSwitchInfo.IsEnabled):
                    UpdateIsEnabled();
                    break;
                case nameof(ToggleSwitchInfo.LabelPadding):
                    LabelPadding = Model.LabelPadding.ToThickness();
                    break;
                case nameof(ToggleSwitchInfo.LabelPosition):
                    LabelPosition = Model.LabelPosition;
                    break;
            }
        }

        protected void UpdateBindingForText()
        {
            UpdateProperty(TextProperty, Model.Text);
        }

        /// <summary>
        /// The model holds IsOn as a string, which is either an expression the designer can turn
        /// into a binding or a plain literal.
        /// </summary>
        protected void UpdateBindingForIsOn()
        {
            UpdateProperty(IsOnProperty, Model.IsOn);

            string raw = Model.IsOn;
            // Removing any earlier binding first means the property ends up with either the new
            // binding or the literal below, never the previous binding.
            if (BindingOperations.IsDataBound(this, IsOnProperty))
            {
                BindingOperations.ClearBinding(this, IsOnProperty);
            }

            if (raw is not null)
            {
                // Raised for any non-null model value, before it is known whether the value
                // resolves to a binding.
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);

                // When GetBinding returns null, the string falls through and is treated as a
                // literal below.
                var binding = ContainingDesigner.GetBinding(raw, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (binding is not null)
                {
                    SetBinding(IsOnProperty, binding);
                    return;
                }
            }

            // The comparison is exact and case-sensitive: "True" gives true, while "true", "False"
            // or a null model value all give false.
            IsOn = raw == "True";
        }

        protected void UpdateBindingForHeader()
        {
            UpdateProperty(HeaderProperty, Model.Header);
        }


        protected void UpdateStyle()
        {
            RegisterControlWithFontChanges(nameof(ToggleSwitchInfo.Font), Model.Font, style => SetFontStyle(BaseControl, style));
        }

        protected void UpdateRadius()
        {
            // A negative radius falls back to 10; zero and positive values pass through unchanged.
            BaseControl.Radius = Model.Radius < 0 ? 10 : Model.Radius;
        }

        protected void UpdateColors()
        {
            // One DotColor string feeds both the on and the off dot. Each string is parsed by
            // ColorConverter, which throws on text it cannot parse.
            BaseControl.OnDotColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.DotColor));
            BaseControl.OffDotColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.DotColor));

            BaseControl.OnBackgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.OnBackgroundBrush));
            BaseControl.OffBackgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.OffBackgroundBrush));
        }

        protected void UpdateBorder()
        {
            // A negative thickness becomes 0; any other value applies evenly on all four sides, so
            // 2 gives (2,2,2,2).
            BaseControl.BorderThickness = Model.BorderThickness >= 0 ? new Thickness(Model.BorderThickness) : new Thickness(0);
            // An empty or whitespace-only model brush falls back to DarkGray instead of being
            // parsed.
            BaseControl.BorderBrush = Model.BorderBrush.IsNotNullOrWhiteSpace() ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.BorderBrush)) : Brushes.DarkGray;
        }

        protected void UpdateIsEnabled()
        {
            BaseControl.IsEnabled = Model.IsEnabled;
        }


        /// <summary>
        /// Chooses which axes to adjust from the thumb that was double-clicked, computes the new
        /// size from the switch box and the 44 by 20 base proportions, writes it into Model.Width
        /// and Model.Height, then calls UpdateBounds.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            var adjustWidth = false;
            var adjustHeight = false;
            // None and three corners adjust both axes, the left and right centres adjust width,
            // and the top and bottom centres adjust height. Any other thumb leaves both flags
            // false and nothing changes.
            if (thumb == ResizeThumbs.None || thumb == ResizeThumbs.TopRight || thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
            {
                adjustWidth = adjustHeight = true;
            }
            else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
            {
                adjustWidth = true;
            }
            else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
            {
                adjustHeight = true;
            }

            if (adjustWidth || adjustHeight)
            {

                var headerTextSize = new Size();
                var onTextSize = new Size();
                var offTextSize = new Size();

                var onOffBox = BaseControl.GetOnOffBox();
                var onOffBoxSize = onOffBox is not null ? new Size(onOffBox.ActualWidth, onOffBox.ActualHeight) : Size.Empty;

                var newWitdh = 0.0;
                var newHeight = 0.0;

                // The base ratio is 44 / 20 = 2.2, and its inverse is about 0.4545.
                var onOffBaseWitdh = 44.0;
                var onOffBaseHeight = 20.0;

                var onOffBaseRatio = onOffBaseWitdh / onOffBaseHeight;
                var onOffBaseRatioInverse = 1 / onOffBaseRatio;

                var headerWitdh = headerTextSize.Width;
                var headerHeight = headerTextSize.Height;
                var onBoxContentWitdh = Math.Max(onTextSize.Width, offTextSize.Width);
                var onBoxContentHeight = Math.Max(onTextSize.Height, offTextSize.Height);

                // With both axes requested, the method either sets both sizes from the text or,
                // when there is no text, fixes only the axis that has drifted from the switch box.
                if (adjustWidth && adjustHeight)
                {
                    var oneStayedBase = true;
                    var otherStayedBase = true;

                    // Without text, each side counts as still at base when it is within 1 pixel of
                    // the on/off box's actual size.
                    if (headerWitdh == 0 && onBoxContentWitdh == 0)
                    {
                        oneStayedBase = Math.Abs(ActualWidth - onOffBoxSize.Width) <= 1;
                        otherStayedBase = Math.Abs(ActualHeight - onOffBoxSize.Height) <= 1;
                    }
                    else
                    {
                        // The width is the wider of the header and the 44-pixel switch plus its
                        // content. The height stacks the header, a 12-pixel gap and the taller of
                        // 20 and the content.
                        newWitdh = Math.Max(headerWitdh, (onOffBaseWitdh + onBoxContentWitdh));
                        newHeight = headerHeight + 12 + Math.Max(onOffBaseHeight, onBoxContentHeight);

                        Model.Width = Math.Round(newWitdh) + 1;
                        Model.Height = Math.Round(newHeight) + 1;
                    }
                    // Only the height drifted: fall through to the height-only step. Only the
                    // width drifted: fall through to the width-only step. Both matched, both
                    // drifted, or the text branch ran (both flags still true): no further step.
                    if (oneStayedBase && !otherStayedBase)
                    {
                        adjustWidth = false;
                    }
                    else if (otherStayedBase && !oneStayedBase)
                    {
                        adjustHeight = false;
                    }
                    else
                    {
                        adjustWidth = false;
                        adjustHeight = false;
                    }
                }

                if (adjustWidth && !adjustHeight)
                {
                    if (headerWitdh == 0 && onBoxContentWitdh == 0)
                    {
                        // Width follows the current height at the 2.2 ratio, e.g. ActualHeight 20
                        // gives 44 and Model.Width 45.
                        newWitdh = ActualHeight * onOffBaseRatio;
                    }
                    else
                    {
                        newWitdh = Math.Max(headerWitdh, (onOffBaseWitdh + onBoxContentWitdh));
                    }
                    Model.Width = Math.Round(newWitdh) + 1;
                }
                else if (!adjustWidth && adjustHeight)
                {
                    if (headerHeight == 0 && onBoxContentHeight == 0)
                    {
                        // Height follows the box width at the inverse ratio minus one, e.g. box
                        // width 44 gives 19, rounded and plus one makes Model.Height 20.
                        newHeight = onOffBoxSize.Width * onOffBaseRatioInverse - 1;
                    }
                    else
                    {
                        newHeight = headerHeight + 12 + Math.Max(onOffBaseHeight, onBoxContentHeight);
                    }
                    Model.Height = Math.Round(newHeight) + 1;
                }

                // Runs whenever a thumb selected at least one axis, even if neither size was
                // written.
                UpdateBounds();
            }
        }
        /// <summary>
        /// Called for any style change; only a style whose name matches the model's font is applied
        /// to BaseControl.
        /// </summary>
        public override void UpdateFont(StyleInfo style)
        {
            // Only the font is relevant here. Updates of the symbol list are not required.
            if (style.Name == Model?.Font)
            {
                SetFontStyle(BaseControl, GetFontStyle(Model.Font));
            }
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the registration made in UpdateStyle, keyed by the model's current font,
            // before the base unload runs.
            UnregisterControlWithFontChanges(Model.Font);
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Static so a default model can be created without an item. The result is typed as the
        /// ControlInfo base.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            return new ToggleSwitchInfo();
        }
    }
}
