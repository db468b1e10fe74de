/*
 * Wraps a WPF PasswordBox found in the template under the name PART_PasswordBox and exposes its
 * text as the bindable Password property, keeping both sides in step. A new Password value is
 * pushed into the inner box, and typing in the inner box is written back to Password.
 * OnApplyTemplate looks up the template parts, sets TemplateApplied and then runs the shadow,
 * caret and background updates, which all do nothing before that flag is set. The caret brush
 * follows the inner foreground, and the inner background decides whether MainGrid keeps its
 * opacity mask, with _brush holding a removed mask so it can be put back.
 */
using Obdenix.Controls.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Obdenix.Controls
{
    public class PBPasswordBox : TemplateControl
    {
        #region Private Member

        /// <summary>
        /// Holds the opacity mask taken off MainGrid while the inner background is transparent, so
        /// UpdateTransparentBackgroundHandling can restore it once an opaque background is set.
        /// </summary>
        private Brush _brush;
        /// <summary>
        /// Inner control from the template; it is null until OnApplyTemplate runs, and it is
        /// replaced, with its handler moved over, each time the template is applied.
        /// </summary>
        private PasswordBox _passwordBox;

        #endregion

        #region Public Properties

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(PBPasswordBox),
            new PropertyMetadata(new CornerRadius(0)));


        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set
            {
                SetValue(PasswordProperty, value);
            }
        }

        /// <summary>
        /// Defaults to an empty string; the callback forwards every change to OnPasswordChanged,
        /// where null is treated as empty for the inner box.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password",
            typeof(string),
            typeof(PBPasswordBox),
            new PropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBPasswordBox)d).OnPasswordChanged((string)e.OldValue, (string)e.NewValue);
        }

        public event RoutedEventHandler PasswordChanged;

        /// <summary>
        /// Before the template is applied the new value only lives in the dependency property;
        /// OnApplyTemplate copies it into the inner box later, and no PasswordChanged event is
        /// raised for it.
        /// </summary>
        protected virtual void OnPasswordChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                // Comparing first stops a loop: a change that came from typing already matches the
                // inner box, so it is not written back, and writing it would raise the inner
                // PasswordChanged again.
                if (_passwordBox.Password != (newValue ?? string.Empty))
                {
                    _passwordBox.Password = newValue ?? string.Empty;
                }
                // Raised for every change after the template is applied, whether it came from
                // code, a binding or the user typing.
                PasswordChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        public double ShadowDepth
        {
            get { return (double)GetValue(ShadowDepthProperty); }
            set
            {
                SetValue(ShadowDepthProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register(
            "ShadowDepth",
            typeof(double),
            typeof(PBPasswordBox),
            new PropertyMetadata(0d, OnShadowDepthPropertyChanged));


        private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBPasswordBox)d).OnShadowDepthChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnShadowDepthChanged(double oldValue, double newValue)
        {
            if (TemplateApplied)
            {
                UpdateShadowEffectOnBorder(newValue);
            }
        }

        /// <summary>
        /// Set in OnApplyTemplate; the update methods check it because the template parts are null
        /// before then.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        protected Grid LayoutRoot { get; set; }

        protected Grid MainGrid { get; set; }

        protected Border MainBorder { get; set; }

        #endregion

        #region Constructors

        public PBPasswordBox()
        {
            DefaultStyleKey = typeof(PBPasswordBox);
            // OnUnloaded is empty here and is there for derived classes to override.
            Unloaded += OnUnloaded;
        }

        #endregion

        #region Public Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;
            MainGrid = GetTemplateChild("MainGrid") as Grid;
            MainBorder = GetTemplateChild("border") as Border;
            // Detaches from the previous inner box when the template is applied again, so the old
            // box no longer writes into Password.
            if (_passwordBox != null)
            {
                _passwordBox.PasswordChanged -= OnInnerPasswordChanged;
            }
            _passwordBox = GetTemplateChild("PART_PasswordBox") as PasswordBox;

            // Must be set before the three update calls, which return without work while it is
            // false.
            TemplateApplied = true;

            UpdateShadowEffectOnBorder(ShadowDepth);
            UpdateCaretBrush();
            UpdateTransparentBackgroundHandling();

            // The stored Password is copied in before the handler is attached, so this initial
            // copy does not echo back through OnInnerPasswordChanged.
            _passwordBox.Password = Password ?? string.Empty;
            _passwordBox.PasswordChanged += OnInnerPasswordChanged;

            // Listen for changes in the foreground property of the passwordBox to keep the caret color in sync
            _passwordBox.RegisterPropertyChangedCallback(Control.ForegroundProperty, OnForegroundPropertyChanged);

            // Listen for changes in the background property of the passwordBox to support transparency
            _passwordBox.RegisterPropertyChangedCallback(Control.BackgroundProperty, OnBackgroundPropertyChanged);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// An existing drop shadow is removed when ShadowDepth is zero or negative and rebuilt
        /// otherwise; with no drop shadow present a new one is created only for a positive depth,
        /// so a depth of 0 on a fresh template leaves LayoutRoot.Effect as it is.
        /// </summary>
        protected virtual void UpdateShadowEffectOnBorder(double shadowDepth)
        {
            if (TemplateApplied)
            {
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
                else if (ShadowDepth > 0)
                {
                    LayoutRoot.Effect = DropShadowEffectHelper.CreateDropShadowEffect(shadowDepth);
                }
            }
        }

        /// <summary>
        /// The caret takes the inner foreground so it matches the text; a null or transparent
        /// foreground would hide the caret, so black is used instead. Both Brushes.Transparent and
        /// any brush whose string form is "#00000000" count as transparent.
        /// </summary>
        protected virtual void UpdateCaretBrush()
        {
            if (TemplateApplied)
            {
                if (_passwordBox.Foreground == null || _passwordBox.Foreground == Brushes.Transparent || _passwordBox.Foreground?.ToString() == "#00000000")
                {
                    _passwordBox.CaretBrush = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    _passwordBox.CaretBrush = _passwordBox.Foreground;
                }
            }
        }

        /// <summary>
        /// A transparent or null inner background removes MainGrid's mask and keeps it in _brush;
        /// an opaque background puts _brush back, but only when MainGrid has no mask of its own by
        /// then.
        /// </summary>
        protected virtual void UpdateTransparentBackgroundHandling()
        {
            if (TemplateApplied)
            {
                if (_passwordBox.Background == null || _passwordBox.Background == Brushes.Transparent || _passwordBox.Background?.ToString() == "#00000000")
                {
                    // Fixes an issue with the transparency masking in the Textbox control in combination with other controls using transparency masking
                    _brush = MainGrid.OpacityMask;
                    MainGrid.OpacityMask = null;
                }
                else
                {
                    // Fixes an issue with the transparency masking in the Textbox control in combination with other controls using transparency masking
                    if (MainGrid.OpacityMask == null)
                    {
                        MainGrid.OpacityMask = _brush;
                    }
                }
            }
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Focus on the outer control is passed on to the inner box, its whole content is selected,
        /// and the event is marked handled so it goes no further.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            _passwordBox.Focus();
            _passwordBox.SelectAll();
            e.Handled = true;
        }

        #endregion

        #region Privat Methods

        private void OnForegroundPropertyChanged(object sender, EventArgs e)
        {
            UpdateCaretBrush();
        }

        private void OnBackgroundPropertyChanged(object sender, EventArgs e)
        {
            UpdateTransparentBackgroundHandling();
        }

        /// <summary>
        /// Copies typed text into Password only when it differs, which keeps the write from
        /// OnPasswordChanged back into the inner box from starting a second round.
        /// </summary>
        private void OnInnerPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (Password != _passwordBox.Password)
            {
                Password = _passwordBox.Password;
            }
        }

        #endregion
    }
}
