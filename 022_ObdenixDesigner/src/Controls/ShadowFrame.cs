/*
 * Draws a frame with an optional title and subtitle, a drop shadow and rounded corners, each
 * driven by a dependency property. Each property's static callback forwards to a virtual
 * On...Changed method, which pushes the new value into the template parts only while
 * TemplateApplied is true. UpdateVisual reapplies every property from its current value, so
 * changes skipped by those handlers are applied when it runs. Title and subtitle text styles are
 * read from the current main window's package styles under the keys "title" and "subtitle".
 */
using Obdenix.Controls;
using Obdenix.Controls.Helpers;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer.Controls;

internal class ShadowFrame : TemplateContentControl

{
    public static int _marginleft = 16;
    /// <summary>
    /// Defaults to an empty string, which UpdateTitle treats as no title and collapses the title
    /// block.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(ShadowFrame),
            new PropertyMetadata(string.Empty, OnTitlePropertyChanged));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    private static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ShadowFrame)d).OnTitleChanged((string)e.OldValue, (string)e.NewValue);
    }

    /// <summary>
    /// Subtitle visibility depends on the title too, so besides updating the title this collapses
    /// the subtitle block whenever either text is empty; for example Title "Sales" with Subtitle
    /// "Q1" leaves it visible, while clearing Title hides it.
    /// </summary>
    protected virtual void OnTitleChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
        {
            UpdateTitle(newValue);

            if (string.IsNullOrEmpty(newValue) || string.IsNullOrEmpty(Subtitle))
            {
                SubtitleTextBlock.Visibility = Visibility.Collapsed;
                return;
            }

            SubtitleTextBlock.Visibility = Visibility.Visible;
        }
    }

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(ShadowFrame),
            new PropertyMetadata(string.Empty, OnSubtitlePropertyChanged));

    public string Subtitle
    {
        // Reports null while Title is empty, even if a subtitle is stored, so UpdateTitle and
        // UpdateVisual never show a subtitle without a title; the stored value comes back once a
        // title is set.
        get
        {
            if (!string.IsNullOrEmpty((string)GetValue(TitleProperty)))
                return (string)GetValue(SubtitleProperty);
            return null;
        }
        set => SetValue(SubtitleProperty, value);
    }

    private static void OnSubtitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ShadowFrame)d).OnSubtitleChanged((string)e.OldValue, (string)e.NewValue);
    }

    protected virtual void OnSubtitleChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
        {
            UpdateSubtitle(newValue);
        }
    }

    public static readonly DependencyProperty ShadowDepthProperty =
        DependencyProperty.Register(nameof(ShadowDepth), typeof(int), typeof(ShadowFrame),
            new PropertyMetadata((int)0, OnShadowDepthPropertyChanged));

    public int ShadowDepth
    {
        get => (int)GetValue(ShadowDepthProperty);
        set => SetValue(ShadowDepthProperty, value);
    }

    private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ShadowFrame)d).OnShadowDepthChanged((int)e.OldValue, (int)e.NewValue);
    }

    protected virtual void OnShadowDepthChanged(int oldValue, int newValue)
    {
        if (TemplateApplied)
        {
            UpdateShadow(newValue);
        }
    }

    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ShadowFrame),
            new PropertyMetadata(default(CornerRadius), OnCornerRadiusPropertyChanged));

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ShadowFrame)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
    }

    protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
    {
        if (TemplateApplied)
        {
            UpdateCornerRadius(newValue);
        }
    }

    /// <summary>
    /// Filled from the template in InitializeTemplate; each stays null if the template has no
    /// element of that name.
    /// </summary>
    public TextBlock TitleTextBlock { get; set; }
    protected TextBlock SubtitleTextBlock { get; set; }
    public Border BorderControl { get; set; }

    static ShadowFrame()
    {
        // Makes the control look up its default style by the ShadowFrame type key instead of the
        // base class's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ShadowFrame),
            new FrameworkPropertyMetadata(typeof(ShadowFrame)));
    }

    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        // Parts are found by the same names as these properties, so the template must name its
        // elements TitleTextBlock, SubtitleTextBlock and BorderControl; the update methods other
        // than the font ones use them without null checks.
        TitleTextBlock = GetTemplateChild(nameof(TitleTextBlock)) as TextBlock;
        SubtitleTextBlock = GetTemplateChild(nameof(SubtitleTextBlock)) as TextBlock;
        BorderControl = GetTemplateChild(nameof(BorderControl)) as Border;
    }

    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        // Title goes before Subtitle: UpdateTitle fills the subtitle text, and UpdateSubtitle then
        // settles its visibility and the title's bottom margin.
        UpdateTitle(Title);
        UpdateSubtitle(Subtitle);
        UpdateShadow(ShadowDepth);
        UpdateTitleFont();
        UpdateSubTitleFont();
        UpdateCornerRadius(CornerRadius);
    }

    private void UpdateTitleFont()
    {
        // Style lookup goes through the main window's view model, so MainWindow.Current and its
        // package must exist when the visual updates; a null style leaves the current style in
        // place.
        var titleStyle = MainWindow.Current.ViewModel.Package.Styles["title"];
        UpdateTitleFont(titleStyle);
    }

    private void UpdateSubTitleFont()
    {
        var subtitleStyle = MainWindow.Current.ViewModel.Package.Styles["subtitle"];
        UpdateSubtitleFont(subtitleStyle);
    }

    public void UpdateTitleFont(StyleInfo style)
    {
        if (style != null)
        {
            if (TitleTextBlock != null)
            {
                TitleTextBlock.Style = style.ToStyle();
            }
        }
    }

    public void UpdateSubtitleFont(StyleInfo style)
    {
        if (style != null)
        {
            if (SubtitleTextBlock != null)
            {
                SubtitleTextBlock.Style = style.ToStyle();
            }
        }
    }

    protected virtual void UpdateTitle(string title)
    {
        if (title.IsNullOrEmpty())
        {
            TitleTextBlock.Text = string.Empty;
            SubtitleTextBlock.Text = string.Empty;
            TitleTextBlock.Visibility = Visibility.Collapsed;
        }
        else
        {
            TitleTextBlock.Text = title;
            SubtitleTextBlock.Text = Subtitle;
            TitleTextBlock.Visibility = Visibility.Visible;
        }
    }

    protected virtual void UpdateSubtitle(string subtitle)
    {
        // Both texts must be non-empty to show the subtitle. Without it the title's bottom margin
        // is set to 14; with it the margin drops to 0 so the subtitle sits right under the title.
        // Left, top and right margins are kept.
        if (subtitle.IsNullOrEmpty() || Title.IsNullOrEmpty())
        {
            SubtitleTextBlock.Text = string.Empty;
            SubtitleTextBlock.Visibility = Visibility.Collapsed;
            TitleTextBlock.Margin = new Thickness(TitleTextBlock.Margin.Left, TitleTextBlock.Margin.Top,
                TitleTextBlock.Margin.Right, 14);
        }
        else
        {
            SubtitleTextBlock.Text = subtitle;
            SubtitleTextBlock.Visibility = Visibility.Visible;
            TitleTextBlock.Margin = new Thickness(TitleTextBlock.Margin.Left, TitleTextBlock.Margin.Top,
                TitleTextBlock.Margin.Right, 0);
        }
    }

    protected virtual void UpdateShadow(int shadowDepth)
    {
        // Zero removes any effect; any other depth, negative included, gets a new drop shadow from
        // DropShadowEffectHelper.
        if (shadowDepth == 0)
        {
            BorderControl.Effect = null;
        }
        else
        {
            BorderControl.Effect = Obdenix.Controls.Helpers.DropShadowEffectHelper.CreateDropShadowEffect(shadowDepth);
        }
    }

    protected virtual void UpdateCornerRadius(CornerRadius cornerRadius)
    {
        BorderControl.CornerRadius = cornerRadius;
    }
}
