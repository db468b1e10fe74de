/*
 * Drives the wizard's vertical step indicator: four step circles joined by three fill lines, plus
 * an optional fifth terminal entry. Brushes and fonts are taken from resources in the constructor.
 * Every visual change goes through Apply, which maps a WizardStep to a state for each circle
 * (SetCircle), a filled or empty state for each line (SetLine), and the fifth entry (ShowTerminal
 * or HideCancel). On first display, PrepareIntro is expected before PlayIntro, and SetStep is used
 * for later animated transitions. SetUserAuthenticationVisible collapses or restores the second
 * step independently of the current step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Obdenix.HUB.Setup.Pages;

/// <summary>
/// The wizard's step indicator. Cancelled / Failed extend the line below the
/// fourth circle with a fifth status entry.
/// </summary>
public partial class WizardSidebar : UserControl
{
    /// <summary>
    /// Full height of a filled connector. Growing animations run from 0 to 28 over 650 ms.
    /// </summary>
    private const double LineHeight = 28.0;
    private const double IntroFadeDurationMs = 450;
    private const double LineFillDurationMs = 650;

    /// <summary>
    /// These fields are assigned in the constructor before any Apply call, so the null-forgiving
    /// initialisers are never observed.
    /// </summary>
    private Brush _pending = null!;
    private Brush _accent = null!;
    private Brush _white = null!;
    private FontFamily _regular = null!;
    private FontFamily _semibold = null!;
    /// <summary>
    /// Null until the first Apply, so the first call always runs. After that, a repeated step is
    /// ignored.
    /// </summary>
    private WizardStep? _current;
    /// <summary>
    /// Starts true, so a first call that passes true is a no-op.
    /// </summary>
    private bool _userAuthVisible = true;

    public WizardSidebar()
    {
        InitializeComponent();
        // FindResource throws when a key cannot be resolved, so these resources must be reachable
        // from this control.
        _pending = (Brush)FindResource("ObdenixStepPendingBrush");
        _accent = (Brush)FindResource("ObdenixAccentBlueBrush");
        _white = Brushes.White;
        _regular = (FontFamily)FindResource("RegularFont");
        _semibold = (FontFamily)FindResource("SemiBoldFont");
        VersionLabel.Text = $"Version {App.SetupInfo.ProductVersion ?? "0.0.0.0"}";
    }

    /// <summary>
    /// Sets the sidebar to <paramref name="step"/> without any animation
    /// and keeps the indicator hidden, to be revealed right after with
    /// <see cref="PlayIntro"/>.
    /// </summary>
    public void PrepareIntro(WizardStep step)
    {
        // The state is set without pops or line growth, and the indicator is then hidden so that
        // PlayIntro can fade it in from 0.
        Apply(step, animate: false);
        Indicator.Opacity = 0;
    }

    /// <summary>
    /// Fades the indicator in.
    /// </summary>
    public void PlayIntro()
    {
        // The fade always starts from 0, regardless of the indicator's current opacity.
        var fade = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(IntroFadeDurationMs))
        {
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
        };
        Indicator.BeginAnimation(OpacityProperty, fade);
    }

    public void SetStep(WizardStep step)
    {
        // Makes the indicator visible when an intro was prepared but never played.
        Indicator.Opacity = 1;
        Apply(step, animate: true);
    }

    /// <summary>
    /// Shows or hides the "User Authentication" step in the indicator.
    /// </summary>
    public void SetUserAuthenticationVisible(bool visible)
    {
        // Repeated calls with the same value are skipped, so the layout is only touched on a real
        // change.
        if (_userAuthVisible == visible) return;
        _userAuthVisible = visible;

        var v = visible ? Visibility.Visible : Visibility.Collapsed;
        Step2Circle.Visibility = v;
        Step2Label.Visibility = v;
        Line2Track.Visibility = v;
        Line2Fill.Visibility = v;
        // A visible row is 24 units high; a height of 0 removes the gap that the hidden step
        // leaves.
        Step2LineRow.Height = visible ? new GridLength(24) : new GridLength(0);
        // When hidden, the line-2 fill is emptied, so on re-showing it appears empty until Apply
        // fills it.
        if (!visible) Line2Fill.Height = 0;
    }

    private void Apply(WizardStep step, bool animate)
    {
        // Because of this check, SetStep with the step already shown does not replay the pop or
        // the line growth.
        if (_current == step) return;
        _current = step;

        switch (step)
        {
            case WizardStep.Components:
                SetCircle(Step1Circle, Step1Glyph, Step1Label, CircleState.Active);
                SetCircle(Step2Circle, Step2Glyph, Step2Label, CircleState.Pending);
                SetCircle(Step3Circle, Step3Glyph, Step3Label, CircleState.Pending);
                SetCircle(Step4Circle, Step4Glyph, Step4Label, CircleState.Pending);
                HideCancel();
                SetLine(Line1Fill, filled: false, animate);
                SetLine(Line2Fill, filled: false, animate);
                SetLine(Line3Fill, filled: false, animate);
                if (animate) Pop(Step1Circle);
                break;

            case WizardStep.UserAuthentication:
                SetCircle(Step1Circle, Step1Glyph, Step1Label, CircleState.Completed);
                SetCircle(Step2Circle, Step2Glyph, Step2Label, CircleState.Active);
                SetCircle(Step3Circle, Step3Glyph, Step3Label, CircleState.Pending);
                SetCircle(Step4Circle, Step4Glyph, Step4Label, CircleState.Pending);
                HideCancel();
                SetLine(Line1Fill, filled: true, animate);
                SetLine(Line2Fill, filled: false, animate);
                SetLine(Line3Fill, filled: false, animate);
                if (animate) Pop(Step2Circle);
                break;

            case WizardStep.InstallationFolder:
                SetCircle(Step1Circle, Step1Glyph, Step1Label, CircleState.Completed);
                SetCircle(Step2Circle, Step2Glyph, Step2Label, CircleState.Completed);
                SetCircle(Step3Circle, Step3Glyph, Step3Label, CircleState.Active);
                SetCircle(Step4Circle, Step4Glyph, Step4Label, CircleState.Pending);
                HideCancel();
                SetLine(Line1Fill, filled: true, animate);
                SetLine(Line2Fill, filled: true, animate);
                SetLine(Line3Fill, filled: false, animate);
                if (animate) Pop(Step3Circle);
                break;

            case WizardStep.Installation:
                SetCircle(Step1Circle, Step1Glyph, Step1Label, CircleState.Completed);
                SetCircle(Step2Circle, Step2Glyph, Step2Label, CircleState.Completed);
                SetCircle(Step3Circle, Step3Glyph, Step3Label, CircleState.Completed);
                SetCircle(Step4Circle, Step4Glyph, Step4Label, CircleState.Active);
                HideCancel();
                SetLine(Line1Fill, filled: true, animate);
                SetLine(Line2Fill, filled: true, animate);
                SetLine(Line3Fill, filled: true, animate);
                if (animate) Pop(Step4Circle);
                break;

            // Finished marks all four circles completed and pops circle 4 again, even though it
            // was already the active circle.
            case WizardStep.Finished:
                SetCircle(Step1Circle, Step1Glyph, Step1Label, CircleState.Completed);
                SetCircle(Step2Circle, Step2Glyph, Step2Label, CircleState.Completed);
                SetCircle(Step3Circle, Step3Glyph, Step3Label, CircleState.Completed);
                SetCircle(Step4Circle, Step4Glyph, Step4Label, CircleState.Completed);
                HideCancel();
                SetLine(Line1Fill, filled: true, animate);
                SetLine(Line2Fill, filled: true, animate);
                SetLine(Line3Fill, filled: true, animate);
                if (animate) Pop(Step4Circle);
                break;

            // Cancelled and Failed leave circle 4 pending with all three lines filled, then extend
            // the indicator with the fifth entry. HideCancel is not called here because
            // ShowTerminal makes those elements visible.
            case WizardStep.Cancelled:
                SetCircle(Step1Circle, Step1Glyph, Step1Label, CircleState.Completed);
                SetCircle(Step2Circle, Step2Glyph, Step2Label, CircleState.Completed);
                SetCircle(Step3Circle, Step3Glyph, Step3Label, CircleState.Completed);
                SetCircle(Step4Circle, Step4Glyph, Step4Label, CircleState.Pending);
                SetLine(Line1Fill, filled: true, animate);
                SetLine(Line2Fill, filled: true, animate);
                SetLine(Line3Fill, filled: true, animate);
                ShowTerminal("Cancelled", animate);
                break;

            case WizardStep.Failed:
                SetCircle(Step1Circle, Step1Glyph, Step1Label, CircleState.Completed);
                SetCircle(Step2Circle, Step2Glyph, Step2Label, CircleState.Completed);
                SetCircle(Step3Circle, Step3Glyph, Step3Label, CircleState.Completed);
                SetCircle(Step4Circle, Step4Glyph, Step4Label, CircleState.Pending);
                SetLine(Line1Fill, filled: true, animate);
                SetLine(Line2Fill, filled: true, animate);
                SetLine(Line3Fill, filled: true, animate);
                ShowTerminal("Failed", animate);
                break;
        }
    }

    /// <summary>
    /// Pending gives a pending-coloured outline with a regular label. Active gives an accent
    /// outline with a white semibold label. Completed fills the circle with the accent, shows the
    /// glyph and keeps a white regular label.
    /// </summary>
    private void SetCircle(Border circle, FrameworkElement glyph, TextBlock label, CircleState state)
    {
        switch (state)
        {
            case CircleState.Pending:
                circle.BorderBrush = _pending;
                circle.Background = Brushes.Transparent;
                glyph.Visibility = Visibility.Collapsed;
                label.Foreground = _pending;
                label.FontFamily = _regular;
                break;
            case CircleState.Active:
                circle.BorderBrush = _accent;
                circle.Background = Brushes.Transparent;
                glyph.Visibility = Visibility.Collapsed;
                label.Foreground = _white;
                label.FontFamily = _semibold;
                break;
            case CircleState.Completed:
                circle.BorderBrush = _accent;
                circle.Background = _accent;
                glyph.Visibility = Visibility.Visible;
                label.Foreground = _white;
                label.FontFamily = _regular;
                break;
        }
    }

    private static void SetLine(Rectangle fill, bool filled, bool animate)
    {
        // A previous animation keeps holding Height; clear it so the
        // assignments below take effect.
        fill.BeginAnimation(FrameworkElement.HeightProperty, null);
        // Emptying is never animated, even when animate is true.
        if (!filled)
        {
            fill.Height = 0;
            return;
        }
        // Only when animating, and only when the cleared Height is below 28, does the fill grow.
        // Otherwise it jumps straight to 28.
        if (!animate || fill.Height >= LineHeight)
        {
            fill.Height = LineHeight;
            return;
        }
        // From is set explicitly to 0, so the growth always starts from an empty line.
        var grow = new DoubleAnimation
        {
            From = 0,
            To = LineHeight,
            Duration = TimeSpan.FromMilliseconds(LineFillDurationMs),
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
        };
        fill.BeginAnimation(FrameworkElement.HeightProperty, grow);
    }

    /// <summary>
    /// The label text is set before the elements become visible, so the old label never shows.
    /// </summary>
    private void ShowTerminal(string label, bool animate)
    {
        Step5Label.Text = label;
        Line4Track.Visibility = Visibility.Visible;
        Line4Fill.Visibility = Visibility.Visible;
        Step5Circle.Visibility = Visibility.Visible;
        Step5Label.Visibility = Visibility.Visible;
        SetLine(Line4Fill, filled: true, animate);
        if (animate)
        {
            Pop(Step5Circle);
            var labelFade = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300));
            Step5Label.BeginAnimation(OpacityProperty, labelFade);
        }
    }

    /// <summary>
    /// Collapses the fifth entry and its connector for every non-terminal step.
    /// </summary>
    private void HideCancel()
    {
        Line4Track.Visibility = Visibility.Collapsed;
        Line4Fill.Visibility = Visibility.Collapsed;
        Step5Circle.Visibility = Visibility.Collapsed;
        Step5Label.Visibility = Visibility.Collapsed;
        Line4Fill.Height = 0;
    }

    /// <summary>
    /// Each pop installs a new ScaleTransform centred on the circle. The circle scales from 0.4 to
    /// 1 over 360 ms, and the BackEase with amplitude 0.5 overshoots slightly past 1 before
    /// settling.
    /// </summary>
    private static void Pop(Border circle)
    {
        var transform = new ScaleTransform(1, 1);
        circle.RenderTransformOrigin = new Point(0.5, 0.5);
        circle.RenderTransform = transform;
        var scale = new DoubleAnimation
        {
            From = 0.4,
            To = 1,
            Duration = TimeSpan.FromMilliseconds(360),
            EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.5 }
        };
        // The same animation drives both axes, so the circle scales uniformly.
        transform.BeginAnimation(ScaleTransform.ScaleXProperty, scale);
        transform.BeginAnimation(ScaleTransform.ScaleYProperty, scale);
    }

    /// <summary>
    /// The three looks a circle can take in SetCircle. A circle's state is derived from the wizard
    /// step each time and not stored.
    /// </summary>
    private enum CircleState
    {
        Pending,
        Active,
        Completed
    }
}
