/*
 * A templated content control that serves as the wizard page layout. It exposes title, subtitle,
 * body, footer, version text, current step and close-button visibility as dependency properties
 * for its template to bind. Once the template is applied, the control looks up the template's
 * PART_CloseButton, hooks its click to shut the application down, and shows or hides it from
 * ShowCloseButton. Two static helpers animate status text blocks: one subscribes to a TextBlock's
 * text changes, and the other plays a fade and upward drift each time new non-empty text arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Obdenix.HUB.Setup.Pages;

/// <summary>
/// Wizard layout shell. A templated content control that exposes the title,
/// subtitle, body, footer, version text and current wizard step to its
/// template, and wires up the template's close button.
/// </summary>
public class WizardPageHost : ContentControl
{
    /// <summary>
    /// The status line starts 6 units below its resting place and slides up to 0 over 260 ms while
    /// it fades in.
    /// </summary>
    private const double StatusInDistance = 6;
    private const double StatusInDurationMs = 260;

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(WizardPageHost),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(WizardPageHost),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty BodyProperty =
        DependencyProperty.Register(nameof(Body), typeof(object), typeof(WizardPageHost),
            new PropertyMetadata(null));

    public static readonly DependencyProperty FooterProperty =
        DependencyProperty.Register(nameof(Footer), typeof(object), typeof(WizardPageHost),
            new PropertyMetadata(null));

    public static readonly DependencyProperty VersionTextProperty =
        DependencyProperty.Register(nameof(VersionText), typeof(string), typeof(WizardPageHost),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Defaults to the first wizard step, Components, until a page sets another step.
    /// </summary>
    public static readonly DependencyProperty CurrentStepProperty =
        DependencyProperty.Register(nameof(CurrentStep), typeof(WizardStep), typeof(WizardPageHost),
            new PropertyMetadata(WizardStep.Components));

    /// <summary>
    /// Shows or hides the template's close button.
    /// </summary>
    public static readonly DependencyProperty ShowCloseButtonProperty =
        DependencyProperty.Register(nameof(ShowCloseButton), typeof(bool), typeof(WizardPageHost),
            new PropertyMetadata(true, (d, _) => ((WizardPageHost)d).ApplyCloseButtonVisibility()));

    /// <summary>
    /// The default style key is overridden so that WPF looks up a style keyed by this type to
    /// supply the template, instead of using ContentControl's style.
    /// </summary>
    static WizardPageHost()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPageHost),
            new FrameworkPropertyMetadata(typeof(WizardPageHost)));
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }
    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }
    public object? Body
    {
        get => GetValue(BodyProperty);
        set => SetValue(BodyProperty, value);
    }
    public object? Footer
    {
        get => GetValue(FooterProperty);
        set => SetValue(FooterProperty, value);
    }
    public string VersionText
    {
        get => (string)GetValue(VersionTextProperty);
        set => SetValue(VersionTextProperty, value);
    }
    public WizardStep CurrentStep
    {
        get => (WizardStep)GetValue(CurrentStepProperty);
        set => SetValue(CurrentStepProperty, value);
    }
    public bool ShowCloseButton
    {
        get => (bool)GetValue(ShowCloseButtonProperty);
        set => SetValue(ShowCloseButtonProperty, value);
    }

    /// <summary>
    /// Called both from the ShowCloseButton change callback and from OnApplyTemplate. Before the
    /// template is applied, GetTemplateChild finds nothing, so the change is skipped here and
    /// applied later by OnApplyTemplate.
    /// </summary>
    private void ApplyCloseButtonVisibility()
    {
        if (GetTemplateChild("PART_CloseButton") is Button closeButton)
        {
            closeButton.Visibility = ShowCloseButton ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public WizardPageHost()
    {
        VersionText = $"Version {App.SetupInfo.ProductVersion ?? "0.0.0.0"}";
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("PART_CloseButton") is Button closeButton)
        {
            // The handler is removed before it is added, so it stays attached at most once if
            // OnApplyTemplate runs again on the same button instance.
            closeButton.Click -= CloseButton_Click;
            closeButton.Click += CloseButton_Click;
        }
        ApplyCloseButtonVisibility();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Ends the whole application, not just the window that hosts this control.
        Application.Current.Shutdown();
    }

    /// <summary>
    /// Whenever the text changes to a non-empty value, brings the text block
    /// into view and plays the status animation on it.
    /// </summary>
    public static void AutoScrollIntoViewOnTextChange(TextBlock? target)
    {
        if (target == null) return;
        // Watches TextProperty through a property descriptor, so any TextBlock can be observed
        // without subclassing it or raising a custom event.
        var descriptor = System.ComponentModel.DependencyPropertyDescriptor
            .FromProperty(TextBlock.TextProperty, typeof(TextBlock));
        descriptor.AddValueChanged(target, (_, _) =>
        {
            // Cleared text skips the scroll and the animation, so only new content draws
            // attention.
            if (string.IsNullOrEmpty(target.Text)) return;
            // Queued on the dispatcher instead of run inside the change notification, so the
            // scroll and animation happen after the text change has finished.
            target.Dispatcher.BeginInvoke(new Action(() =>
            {
                target.BringIntoView();
                AnimateStatusIn(target);
            }), System.Windows.Threading.DispatcherPriority.Render);
        });
    }

    /// <summary>
    /// Soft fade-in plus small drift up for a freshly-bound status line, so
    /// results and errors do not pop in without any sense of motion.
    /// </summary>
    public static void AnimateStatusIn(TextBlock target)
    {
        // Guards against a null target even though the parameter is non-nullable.
        if (target == null) return;
        // A new TranslateTransform replaces any existing RenderTransform on each call, so repeated
        // updates restart the drift from an offset of 6.
        var translate = new TranslateTransform(0, StatusInDistance);
        target.RenderTransform = translate;
        var fade = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(StatusInDurationMs));
        // Only the slide is eased out; the fade runs linearly from 0 to 1 over the same 260 ms.
        var slide = new DoubleAnimation(StatusInDistance, 0,
            TimeSpan.FromMilliseconds(StatusInDurationMs))
        {
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
        };
        // Opacity is animated on the element and Y on the transform, so the two animations run
        // side by side without conflict.
        target.BeginAnimation(UIElement.OpacityProperty, fade);
        translate.BeginAnimation(TranslateTransform.YProperty, slide);
    }
}
