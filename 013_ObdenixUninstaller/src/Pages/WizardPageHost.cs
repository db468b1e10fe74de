using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Uninstaller.Pages;

/// <summary>
/// Wizard-style page shell: title bar with a close button (X), a body content area, and a footer with buttons.
///
/// The close button defaults to visible. Hiding the button changes only the control itself, not the
/// corners, the background or the title bar drag region.
/// </summary>
public class WizardPageHost : ContentControl
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title),
        typeof(string),
        typeof(WizardPageHost),
        new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty BodyProperty = DependencyProperty.Register(
        nameof(Body),
        typeof(object),
        typeof(WizardPageHost),
        new PropertyMetadata(null));

    public static readonly DependencyProperty FooterProperty = DependencyProperty.Register(
        nameof(Footer),
        typeof(object),
        typeof(WizardPageHost),
        new PropertyMetadata(null));

    public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
        nameof(ShowCloseButton),
        typeof(bool),
        typeof(WizardPageHost),
        new PropertyMetadata(true, static (d, _) => ((WizardPageHost)d).ApplyCloseButtonVisibility()));

    static WizardPageHost()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPageHost), new FrameworkPropertyMetadata(typeof(WizardPageHost)));
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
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

    /// <summary>
    /// Whether the title bar carries a close button. Defaults to true so every existing caller
    /// keeps its button. Turning it off removes only the control — the corners, the background
    /// and the drag region of the title bar stay as they are.
    /// </summary>
    public bool ShowCloseButton
    {
        get => (bool)GetValue(ShowCloseButtonProperty);
        set => SetValue(ShowCloseButtonProperty, value);
    }

    private void ApplyCloseButtonVisibility()
    {
        // Before the template is applied the part does not exist yet; OnApplyTemplate calls this
        // again to catch up.
        if (GetTemplateChild("PART_CloseButton") is Button closeButton)
        {
            closeButton.Visibility = ShowCloseButton ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public event EventHandler? CloseRequested;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (GetTemplateChild("PART_CloseButton") is Button closeButton)
        {
            // Removing first keeps the handler attached only once if the template is applied more
            // than once.
            closeButton.Click -= CloseButton_Click;
            closeButton.Click += CloseButton_Click;
        }

        ApplyCloseButtonVisibility();

        // Adapt the window height to the body: when the body does not fit between the title bar and
        // the footer, grow the window (within the visible screen area). Shrinking below the body
        // height stays scrollable.
        _bodyScroll = GetTemplateChild("BodyScroll") as ScrollViewer;
        _bodyContent = GetTemplateChild("PART_BodyContent") as FrameworkElement;

        if (_bodyContent is not null)
        {
            // Same unsubscribe-then-subscribe pattern, so repeated template application adds no
            // duplicate size handlers.
            _bodyContent.SizeChanged -= BodyContent_SizeChanged;
            _bodyContent.SizeChanged += BodyContent_SizeChanged;
        }
    }

    private ScrollViewer? _bodyScroll;

    private FrameworkElement? _bodyContent;

    private const double WindowScreenMargin = 32;

    private void BodyContent_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Queued until after layout, so the viewport height already reflects the window.
        Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(GrowWindowToFitBody));
    }

    private void GrowWindowToFitBody()
    {
        if (_bodyScroll is null || _bodyContent is null)
        {
            return;
        }

        var viewportHeight = _bodyScroll.ViewportHeight;
        // A viewport of one pixel or less means layout has not settled yet, so growing now would
        // use wrong numbers.
        if (viewportHeight <= 1 || _bodyContent.ActualHeight <= 0)
        {
            return;
        }

        var contentHeight = _bodyContent.ActualHeight + _bodyContent.Margin.Top + _bodyContent.Margin.Bottom;
        var missing = contentHeight - viewportHeight;
        // A gap of a pixel or less is rounding noise and would make the window grow in tiny steps.
        if (missing <= 1)
        {
            return;
        }

        var window = Window.GetWindow(this);
        if (window is null || double.IsNaN(window.ActualHeight) || window.ActualHeight <= 0)
        {
            return;
        }

        var work = SystemParameters.WorkArea;
        // Example: a 1040-pixel work area caps the window at 1008 pixels, however tall the body
        // is.
        var maxHeight = work.Height - WindowScreenMargin;
        var newHeight = Math.Min(window.ActualHeight + missing, maxHeight);
        var grow = newHeight - window.ActualHeight;
        if (grow <= 1)
        {
            return;
        }

        window.Height = newHeight;

        // Half the growth is taken from the top so the window grows around its centre, then it is
        // clamped to stay within the work area; if it is taller than the area, the top edge wins.
        var top = window.Top - grow / 2;
        window.Top = Math.Max(work.Top, Math.Min(top, work.Bottom - newHeight));
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Without a subscriber the close button ends the whole application.
        if (CloseRequested is not null)
        {
            CloseRequested(this, EventArgs.Empty);
        }
        else
        {
            Application.Current.Shutdown();
        }
    }
}
