/*
 * A WPF TextBox that adds corner radius, input type, multiline and drop-shadow settings, and keeps
 * its caret brush and an inner grid's opacity mask in step with Foreground and Background.
 * OnApplyTemplate finds the template parts, sets TemplateApplied, then runs each Update method
 * once with the current values; before that, the property-changed paths do nothing. Foreground and
 * Background are watched through DependencyObjectHelper callbacks that are registered after
 * templating, removed on Unloaded and re-added on Loaded. The _brush field carries the grid's
 * opacity mask across periods of transparent background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Obdenix.Controls.Helpers;

namespace Obdenix.Controls
{
    public class PBTextBox : TextBox
    {
        #region Dependency Properties

        /// <summary>
        /// Has no change callback, and no code in this class reads it.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius", typeof(CornerRadius), typeof(PBTextBox),
            new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Has no change callback; it is only touched when the template is applied.
        /// </summary>
        public static readonly DependencyProperty InputTypeProperty =
            DependencyProperty.Register("InputType", typeof(PBTextBoxInputType), typeof(PBTextBox),
                new PropertyMetadata(PBTextBoxInputType.Text));

        /// <summary>
        /// The callback forwards to a virtual method, so subclasses can react to the change.
        /// </summary>
        public static readonly DependencyProperty MultilineProperty =
            DependencyProperty.Register("Multiline", typeof(bool), typeof(PBTextBox),
                new PropertyMetadata(false, OnMultilinePropertyChanged));

        public static readonly DependencyProperty ShadowDepthProperty =
            DependencyProperty.Register("ShadowDepth", typeof(double), typeof(PBTextBox),
                new PropertyMetadata(0.0d, OnShadowDepthPropertyChanged));

        #endregion

        #region Public properties

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public PBTextBoxInputType InputType
        {
            get { return (PBTextBoxInputType)GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }

        public bool Multiline
        {
            get { return (bool)GetValue(MultilineProperty); }
            set { SetValue(MultilineProperty, value); }
        }

        private static void OnMultilinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBTextBox)d).OnMultilineChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// A change made before the template exists is not lost: OnApplyTemplate calls
        /// UpdateMultiline with the current value.
        /// </summary>
        protected virtual void OnMultilineChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                UpdateMultiline(newValue);
            }
        }

        public double ShadowDepth
        {
            get { return (double)GetValue(ShadowDepthProperty); }
            set { SetValue(ShadowDepthProperty, value); }
        }

        private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBTextBox)d).OnShadowDepthChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// As with Multiline, an early value is picked up later by OnApplyTemplate.
        /// </summary>
        protected virtual void OnShadowDepthChanged(double oldValue, double newValue)
        {
            if (TemplateApplied)
            {
                UpdateShadowEffectOnBorder(newValue);
            }
        }

        #endregion

        #region Template

        protected bool TemplateApplied { get; set; }
        protected Grid LayoutRoot { get; set; }
        protected Grid MainGrid { get; set; }
        protected Border MainBorder { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Loaded and Unloaded are hooked here so the Foreground and Background callbacks can be
        /// detached and restored as the control leaves and re-enters the tree.
        /// </summary>
        public PBTextBox()
        {
            DefaultStyleKey = typeof(PBTextBox);
            Unloaded += OnUnloaded;
            Loaded += OnLoadedRestoreCallbacks;
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must supply Grids named LayoutRoot and MainGrid, because the shadow and
            // background updates use them without checking.
            LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;
            MainGrid = GetTemplateChild("MainGrid") as Grid;
            MainBorder = GetTemplateChild("border") as Border;
            // Must be set before the Update calls below, since each returns early while it is
            // false.
            TemplateApplied = true;

            UpdateMultiline(Multiline);
            UpdateInputType(InputType);
            UpdateShadowEffectOnBorder(ShadowDepth);
            UpdateCaretBrush();
            UpdateTransparentBackgroundHandling();
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, ForegroundProperty,
                OnForegroundPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, BackgroundProperty,
                OnBackgroundPropertyChanged);
        }

        protected virtual void UpdateMultiline(bool multiline)
        {
            if (TemplateApplied)
            {
                // In both modes Tab still moves focus; only Enter handling and wrapping differ.
                if (multiline)
                {
                    AcceptsReturn = true;
                    AcceptsTab = false;
                    TextWrapping = TextWrapping.Wrap;
                }
                else
                {
                    AcceptsReturn = false;
                    AcceptsTab = false;
                    TextWrapping = TextWrapping.NoWrap;
                }
            }
        }

        protected virtual void UpdateInputType(PBTextBoxInputType inputType)
        {
            if (TemplateApplied)
            {
                InputType = InputType;
            }
        }

        protected virtual void UpdateShadowEffectOnBorder(double shadowDepth)
        {
            if (TemplateApplied)
            {
                // Four cases: existing shadow and depth <= 0 removes it; existing shadow and depth
                // > 0 replaces it with a new effect; no drop shadow and depth > 0 adds one;
                // otherwise the effect is left alone. For example, depth 3 adds a shadow and a
                // later 0 clears it.
                if (LayoutRoot.Effect is DropShadowEffect)
                {
                    if (ShadowDepth <= 0)
                    {
                        LayoutRoot.Effect = null;
                    }
                    else
                    {
                        LayoutRoot.Effect = DropShadowEffectHelper.CreateDropShadowEffect(shadowDepth);
                    }
                }
                else
                {
                    if (ShadowDepth > 0)
                    {
                        LayoutRoot.Effect = DropShadowEffectHelper.CreateDropShadowEffect(shadowDepth);
                    }
                }
            }
        }

        protected virtual void UpdateCaretBrush()
        {
            if (TemplateApplied)
            {
                // A transparent caret would be invisible, so black is used when the foreground is
                // null, the shared Transparent brush, or any brush whose text form is fully
                // transparent black.
                if (Foreground == null || Foreground == Brushes.Transparent || Foreground?.ToString() == "#00000000")
                {
                    CaretBrush = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    CaretBrush = Foreground;
                }
            }
        }

        /// <summary>
        /// Holds MainGrid's opacity mask while it is cleared for a transparent background.
        /// </summary>
        private Brush _brush;

        protected virtual void UpdateTransparentBackgroundHandling()
        {
            if (TemplateApplied)
            {
                // With Background set to Transparent, the mask is stored and removed; when a
                // visible brush such as Red is set later, the stored mask is put back, but only if
                // the grid currently has none.
                if (Background == null || Background == Brushes.Transparent || Background?.ToString() == "#00000000")
                {
                    _brush = MainGrid.OpacityMask;
                    MainGrid.OpacityMask = null;
                }
                else
                {
                    if (MainGrid.OpacityMask == null)
                    {
                        MainGrid.OpacityMask = _brush;
                    }
                }
            }
        }

        /// <summary>
        /// Virtual and also called from OnLoadedRestoreCallbacks to clear existing registrations.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, ForegroundProperty,
                OnForegroundPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, BackgroundProperty,
                OnBackgroundPropertyChanged);
        }

        private void OnLoadedRestoreCallbacks(object sender, RoutedEventArgs e)
        {
            if (TemplateApplied)
            {
                // Removing the callbacks first keeps a load that follows OnApplyTemplate, or a
                // reload, from registering the same handlers twice.
                OnUnloaded(sender, e);
                DependencyObjectHelper.RegisterPropertyChangedCallback(this, ForegroundProperty,
                    OnForegroundPropertyChanged);
                DependencyObjectHelper.RegisterPropertyChangedCallback(this, BackgroundProperty,
                    OnBackgroundPropertyChanged);
                // Catches up on Foreground or Background changes made while unloaded, when no
                // callbacks were attached.
                UpdateCaretBrush();
                UpdateTransparentBackgroundHandling();
            }
        }

        /// <summary>
        /// Raised through the callback registered with DependencyObjectHelper.
        /// </summary>
        private void OnForegroundPropertyChanged(object sender, EventArgs e)
        {
            UpdateCaretBrush();
        }

        private void OnBackgroundPropertyChanged(object sender, EventArgs e)
        {
            UpdateTransparentBackgroundHandling();
        }

        #endregion
    }
}
