/*
 * Keeps a PBToggleSwitchOld on the design surface in step with a ToggleSwitchInfoOld model.
 * UpdateVisual pushes every model value into the control and the item's dependency properties,
 * while UpdateVisualOnModelChanged runs only the updater that matches the changed property name.
 * IsOn, OnContent and OffContent each accept either a binding expression resolved by the
 * containing designer or a literal. The model's font is registered for change notifications in
 * UpdateStyle and released on unload. A double-click on a resize thumb measures the header and
 * on/off texts with TextSizeHelper and resizes the model around the switch box from a 44 by 20
 * base.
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
    [DebuggerDisplay("ToggleSwitchOld = {OnContent} / {OffContent}")]
    internal class ToggleSwitchItemOld : FontBasedDesignerControl<PBToggleSwitchOld, ToggleSwitchInfoOld>, IResizeAction
    {
        /// <summary>
        /// Defaults to true until UpdateBindingForIsOn sets a literal or a binding from the model.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(ToggleSwitchItemOld), new PropertyMetadata(true));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ToggleSwitchItemOld), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty OnContentProperty = DependencyProperty.Register("OnContent", typeof(string), typeof(ToggleSwitchItemOld), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty OffContentProperty = DependencyProperty.Register("OffContent", typeof(string), typeof(ToggleSwitchItemOld), new PropertyMetadata(string.Empty));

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

        public override bool UseDefaultActionOnDrag => false;

        

        static ToggleSwitchItemOld()
        {
            // Makes WPF resolve this item's template from a style keyed by ToggleSwitchItemOld
            // rather than by the base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitchItemOld), new FrameworkPropertyMetadata(typeof(ToggleSwitchItemOld)));
        }

        public ToggleSwitchItemOld() : this(new ToggleSwitchInfoOld())
        {
        }

        public ToggleSwitchItemOld(ToggleSwitchInfoOld model) : base(model)
        {
        }


        /// <summary>
        /// Full refresh after the base refresh. The two content updaters matter for resizing,
        /// because UpdateAfterThumbDoubleClicked measures OnContent and OffContent.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateBindingForIsOn();
            UpdateBindingForHeader();
            UpdateBindingForOnContent();
            UpdateBindingForOffContent();
            UpdateStyle();
            UpdateRadius();
            UpdateColors();
            UpdateIsEnabled();
        }

        /// <summary>
        /// Names not matched here are handled only by the base call. BorderBrush shares the colour
        /// branch because UpdateColors also builds the border brushes.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            if (propertyName == nameof(ToggleSwitchInfoOld.IsOn))
            {
                UpdateBindingForIsOn();
            }
            else if (propertyName == nameof(ToggleSwitchInfoOld.Header))
            {
                UpdateBindingForHeader();
            }
            else if (propertyName == nameof(ToggleSwitchInfoOld.OnContent))
            {
                UpdateBindingForOnContent();
            }
            else if (propertyName == nameof(ToggleSwitchInfoOld.OffContent))
            {
                UpdateBindingForOffContent();
            }
            else if (propertyName == nameof(ToggleSwitchInfoOld.Font))
            {
                UpdateStyle();
            }
            else if (propertyName == nameof(ToggleSwitchInfoOld.Radius))
            {
                UpdateRadius();
            }
            else if (propertyName == nameof(ToggleSwitchInfoOld.DotColor) || propertyName == nameof(ToggleSwitchInfoOld.BorderBrush) || propertyName == nameof(ToggleSwitchInfoOld.OnBackgroundBrush) || propertyName == nameof(ToggleSwitchInfoOld.OffBackgroundBrush))
            {
                UpdateColors();
            }
            else if (propertyName == nameof(ToggleSwitchInfoOld.IsEnabled))
            {
                UpdateIsEnabled();
            }
        }



        /// <summary>
        /// Model.IsOn is a string, either an expression the designer can resolve to a binding or a
        /// literal.
        /// </summary>
        protected void UpdateBindingForIsOn()
        {
            UpdateProperty(IsOnProperty, Model.IsOn);

            string raw = Model.IsOn;
            // Any earlier binding is removed first, so the property ends up with either the new
            // binding or the literal below.
            if (BindingOperations.IsDataBound(this, IsOnProperty))
            {
                BindingOperations.ClearBinding(this, IsOnProperty);
            }

            if (raw is not null)
            {
                // Raised for every non-null model value, whether or not it turns out to be a
                // binding.
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);

                // A null binding from GetBinding means the string is used as a literal below.
                var binding = ContainingDesigner.GetBinding(raw, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (binding is not null)
                {
                    SetBinding(IsOnProperty, binding);
                    return;
                }
            }

            // Exact, case-sensitive match: only "True" gives true; "true", "False" or null all
            // give false.
            IsOn = raw == "True";
        }

        protected void UpdateBindingForHeader()
        {
            UpdateProperty(HeaderProperty, Model.Header);
        }

        /// <summary>
        /// Same steps as IsOn but without the display-name event. The literal is copied as-is, so a
        /// null model value leaves OnContent null.
        /// </summary>
        protected void UpdateBindingForOnContent()
        {
            string raw = Model.OnContent;
            if (BindingOperations.IsDataBound(this, OnContentProperty))
            {
                BindingOperations.ClearBinding(this, OnContentProperty);
            }

            if (raw is not null)
            {
                var binding = ContainingDesigner.GetBinding(raw, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (binding is not null)
                {
                    SetBinding(OnContentProperty, binding);
                    return;
                }
            }

            OnContent = raw;
        }

        /// <summary>
        /// Mirrors UpdateBindingForOnContent for the off-state text.
        /// </summary>
        protected void UpdateBindingForOffContent()
        {
            string raw = Model.OffContent;
            if (BindingOperations.IsDataBound(this, OffContentProperty))
            {
                BindingOperations.ClearBinding(this, OffContentProperty);
            }

            if (raw is not null)
            {
                var binding = ContainingDesigner.GetBinding(raw, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (binding is not null)
                {
                    SetBinding(OffContentProperty, binding);
                    return;
                }
            }

            OffContent = raw;
        }


        protected void UpdateStyle()
        {
            RegisterControlWithFontChanges(nameof(ToggleSwitchInfoOld.Font), Model.Font, style => SetFontStyle(BaseControl, style));
        }

        protected void UpdateRadius()
        {
            // Negative radius values fall back to 10; zero or positive values are used directly.
            BaseControl.Radius = Model.Radius < 0 ? 10 : Model.Radius;
        }

        protected void UpdateColors()
        {
            // DotColor drives both dot states and BorderBrush both border states. ColorConverter
            // throws on strings it cannot parse.
            BaseControl.OnDotColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.DotColor));
            BaseControl.OffDotColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.DotColor));

            BaseControl.OnBorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.BorderBrush));
            BaseControl.OffBorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.BorderBrush));

            BaseControl.OnBackgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.OnBackgroundBrush));
            BaseControl.OffBackgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.OffBackgroundBrush));
        }

        protected void UpdateIsEnabled()
        {
            BaseControl.IsEnabled = Model.IsEnabled;
        }


        /// <summary>
        /// Chooses the axes from the double-clicked thumb, measures the texts, computes sizes from
        /// the switch box and the 44 by 20 base, writes them into the model, then calls
        /// UpdateBounds.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            var adjustWidth = false;
            var adjustHeight = false;
            // None and three corners adjust both axes, the left and right centres adjust width
            // only, and the top and bottom centres adjust height only. Any other thumb changes
            // nothing.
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
                // Text is measured only when present, using the font of the matching part of the
                // base control. If that part cannot be found, the size becomes Size.Empty instead.
                if (Header.IsNotNullOrEmpty())
                {
                    var headerControl = BaseControl.GetHeaderControl();
                    headerTextSize = headerControl is not null ? Obdenix.Controls.Helpers.TextSizeHelper.Calculate(Header, headerControl.FontFamily, headerControl.FontStyle, headerControl.FontWeight, headerControl.FontSize) : Size.Empty;
                }
                var onTextSize = new Size();
                if (OnContent.IsNotNullOrEmpty())
                {
                    var onContential = BaseControl.GetOnContentControl();
                    onTextSize = onContential is not null ? Obdenix.Controls.Helpers.TextSizeHelper.Calculate(OnContent, onContential.FontFamily, onContential.FontStyle, onContential.FontWeight, onContential.FontSize) : Size.Empty;
                }
                var offTextSize = new Size();
                if (OffContent.IsNotNullOrEmpty())
                {
                    var offContential = BaseControl.GetOnContentControl();
                    offTextSize = offContential is not null ? Obdenix.Controls.Helpers.TextSizeHelper.Calculate(OffContent, offContential.FontFamily, offContential.FontStyle, offContential.FontWeight, offContential.FontSize) : Size.Empty;
                }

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

                // With both axes requested, either both sizes are computed from the texts or, with
                // no text, only the axis that drifted from the box is corrected.
                if (adjustWidth && adjustHeight)
                {
                    var oneStayedBase = true;
                    var otherStayedBase = true;

                    // Without text, a side counts as still at base when it is within 1 pixel of
                    // the on/off box's actual size.
                    if (headerWitdh == 0 && onBoxContentWitdh == 0)
                    {
                        oneStayedBase = Math.Abs(ActualWidth - onOffBoxSize.Width) <= 1;
                        otherStayedBase = Math.Abs(ActualHeight - onOffBoxSize.Height) <= 1;
                    }
                    else
                    {
                        // Example: a header of 60 by 16 and content of 30 by 16 give width max(60,
                        // 44 + 30) = 74 and height 16 + 12 + max(20, 16) = 48, stored as 75 and
                        // 49.
                        newWitdh = Math.Max(headerWitdh, (onOffBaseWitdh + onBoxContentWitdh));
                        newHeight = headerHeight + 12 + Math.Max(onOffBaseHeight, onBoxContentHeight);

                        Model.Width = Math.Round(newWitdh) + 1;
                        Model.Height = Math.Round(newHeight) + 1;
                    }
                    // Only the height drifted: height-only step. Only the width drifted:
                    // width-only step. Both matched, both drifted, or the text branch ran (both
                    // flags still true): no further resize.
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
                        // No text: width follows the current height at 2.2, e.g. 20 gives 44,
                        // stored as 45.
                        newWitdh = ActualHeight * onOffBaseRatio;
                    }
                    else
                    {
                        // With text: the same width rule used when both axes change.
                        newWitdh = Math.Max(headerWitdh, (onOffBaseWitdh + onBoxContentWitdh));
                    }
                    Model.Width = Math.Round(newWitdh) + 1;
                }
                else if (!adjustWidth && adjustHeight)
                {
                    if (headerHeight == 0 && onBoxContentHeight == 0)
                    {
                        // No text: height follows the box width at the inverse ratio minus one,
                        // e.g. 44 gives 19, stored as 20.
                        newHeight = onOffBoxSize.Width * onOffBaseRatioInverse - 1;
                    }
                    else
                    {
                        // With text: the header height plus a 12-pixel gap plus the taller of 20
                        // and the content height.
                        newHeight = headerHeight + 12 + Math.Max(onOffBaseHeight, onBoxContentHeight);
                    }
                    Model.Height = Math.Round(newHeight) + 1;
                }

                // Runs whenever a thumb selected at least one axis, even if no size was written.
                UpdateBounds();
            }
        }
        /// <summary>
        /// Runs on any style change but applies only a style whose name equals the model's font.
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
            // Releases the registration made in UpdateStyle for the model's current font before
            // the base unload runs.
            UnregisterControlWithFontChanges(Model.Font);
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Static so a default model can be made without an item. The result is returned as the
        /// ControlInfo base type.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            return new ToggleSwitchInfoOld();
        }
    }
}
