/*
 * Draws a bordered, optionally shadowed box with title and subtitle text by forwarding its own
 * properties to an inner WPF Border and to named template parts. InitializeTemplate finds the
 * LayoutRoot grid, which carries the drop shadow, and the two text blocks. UpdateVisual then
 * copies stroke, corner radius, brushes and size onto the Border and grid, applies the shadow and
 * fonts, and registers change callbacks for Background, BorderBrush, Width and Height, which
 * OnUnloaded removes. Individual property callbacks touch the visuals only while TemplateApplied
 * is true. The subtitle shows only while a title is present.
 */
using Obdenix.Common.Logging;
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Controls.Helpers;

using Control = System.Windows.Controls.Control;
using FrameworkElement = System.Windows.FrameworkElement;
using Color = System.Windows.Media.Color;
using Style = System.Windows.Style;
using System.Windows.Media;
using Obdenix;
using StringExtensions = Obdenix.StringExtensions;
using System.Windows.Media.Effects;
using Obdenix.Controls;

namespace Obdenix.Runtime.Controls;

public class ObdenixRectangle : ObdenixControl<Border>
{

    #region DependencyProperties
    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
    /// <summary>
    /// The default CornerRadius gives square corners, and once the template exists a change is
    /// copied straight to the Border.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ObdenixRectangle), new PropertyMetadata(default(CornerRadius), OnCornerRadiusPropertyChanged));

    private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixRectangle)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);

    protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
    {
        if (TemplateApplied) { BaseControl.CornerRadius = newValue; }
    }

    public int ZIndex
    {
        get => (int)GetValue(ZIndexProperty);
        set => SetValue(ZIndexProperty, value);
    }

    /// <summary>
    /// Stored with a default of 0.
    /// </summary>
    public static readonly DependencyProperty ZIndexProperty =
        DependencyProperty.Register(nameof(ZIndex), typeof(int), typeof(ObdenixRectangle), new PropertyMetadata(0));


    public int ShadowDepth
    {
        get => (int)GetValue(ShadowDepthProperty);
        set => SetValue(ShadowDepthProperty, value);
    }

    /// <summary>
    /// The default of 0 means no shadow, and any value at or below zero removes the effect.
    /// </summary>
    public static readonly DependencyProperty ShadowDepthProperty =
        DependencyProperty.Register(nameof(ShadowDepth), typeof(int), typeof(ObdenixRectangle), new PropertyMetadata(0, OnShadowDepthPropertyChanged));

    private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixRectangle)d).OnShadowDepthChanged((int)e.OldValue, (int)e.NewValue);

    protected override void OnShadowDepthChanged(int oldValue, int newValue)
    {
        if (TemplateApplied) { SetShadowDepth(newValue); }
    }


    public Thickness StrokeThickness
    {
        get => (Thickness)GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    /// <summary>
    /// The default Thickness(0) draws no stroke, and a change is copied to the Border's
    /// BorderThickness.
    /// </summary>
    public static readonly DependencyProperty StrokeThicknessProperty =
        DependencyProperty.Register(nameof(StrokeThickness), typeof(Thickness), typeof(ObdenixRectangle),
            new PropertyMetadata(new Thickness(0), OnStrokeThicknessPropertyChanged));

    private static void OnStrokeThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixRectangle)d).OnStrokeThicknessChanged((Thickness)e.OldValue, (Thickness)e.NewValue);

    private void OnStrokeThicknessChanged(Thickness oldValue, Thickness newValue)
    {
        if (TemplateApplied) { BaseControl.BorderThickness = newValue; }
    }

    #endregion

    #region Template

    /// <summary>
    /// shadow holds the LayoutRoot grid that carries the drop shadow effect and is sized together
    /// with the Border.
    /// </summary>
    private Grid? shadow;
    private TextBlock? titleTextBlock;
    private TextBlock? subtitleTextBlock;

    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="ObdenixRectangle"/> class.
    /// </summary>
    public ObdenixRectangle()
    {
        this.DefaultStyleKey = typeof(ObdenixRectangle);
    }

    #endregion

    /// <summary>
    /// The `as` casts yield null when a part is missing or of another type. UpdateVisual
    /// dereferences all three with `!`, so the template must supply a Grid named LayoutRoot and
    /// TextBlocks named TitleTextBlock and SubtitleTextBlock.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        shadow = GetTemplateChild("LayoutRoot") as Grid;
        titleTextBlock = GetTemplateChild("TitleTextBlock") as TextBlock;
        subtitleTextBlock = GetTemplateChild("SubtitleTextBlock") as TextBlock;
    }

    #region Visual

    /// <summary>
    /// Registers callbacks for the inherited Background, BorderBrush, Width and Height properties,
    /// which have no change hooks of their own here, then copies the current values once.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        // Setup change delegates

        this.RegisterPropertyChangedCallback(Control.BackgroundProperty, OnBackgroundPropertyChanged);
        this.RegisterPropertyChangedCallback(Control.BorderBrushProperty, OnBorderBrushPropertyChanged);
        this.RegisterPropertyChangedCallback(FrameworkElement.WidthProperty, OnSizePropertiesChanged);
        this.RegisterPropertyChangedCallback(FrameworkElement.HeightProperty, OnSizePropertiesChanged);

        // Initialize controls

        BaseControl!.BorderThickness = StrokeThickness;
        BaseControl!.CornerRadius = CornerRadius;
        BaseControl.BorderBrush = BorderBrush;
        BaseControl.Background = Background;
        // The chained assignment gives the grid and the Border the same Height, and the next line
        // does the same for Width, so the shadow stays the size of the box.
        BaseControl.Height = shadow!.Height = Height;
        BaseControl.Width = shadow.Width = Width;

        SetShadowDepth(ShadowDepth);

        // Looks up styles named "title" and "subtitle" for the two text blocks.
        UpdateFont("title", titleTextBlock!);
        UpdateFont("subtitle", subtitleTextBlock!);

        titleTextBlock!.Text = Title;
        // Shows the subtitle only if a title exists. For example, with Title "" and Subtitle
        // "Info" the subtitle block stays empty.
        subtitleTextBlock!.Text = string.IsNullOrEmpty(Title) ? string.Empty : Subtitle;

    }

    /// <summary>
    /// Catches and logs any exception so that a failed style lookup does not break the rest of
    /// UpdateVisual, and the lambda assigns the style that StyleHelper hands back.
    /// </summary>
    protected virtual void UpdateFont(string fontName, TextBlock textBlock)
    {
        try
        {
            StyleHelper.TryUpdateStyle(this, fontName, style => textBlock.Style = style);
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
    }

    /// <summary>
    /// For example, a depth of 3 gets an effect built by DropShadowEffectHelper, while 0 or -2
    /// clears the effect.
    /// </summary>
    private void SetShadowDepth(int shadowDepth)
    {
        if (shadowDepth <= 0)
        {
            shadow!.Effect = null;
            return;
        }

        shadow!.Effect = DropShadowEffectHelper.CreateDropShadowEffect(shadowDepth);
    }

    #endregion

    /// <summary>
    /// Refreshes both blocks, because the subtitle's visibility depends on whether the new title is
    /// empty.
    /// </summary>
    public override void OnTitleChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
        {
            titleTextBlock!.Text = newValue;
            subtitleTextBlock!.Text = StringExtensions.IsNullOrEmpty(newValue) ? string.Empty : Subtitle;
        }
    }

    /// <summary>
    /// Decides from the text the title block currently shows, so a subtitle change while the title
    /// is empty leaves the subtitle blank.
    /// </summary>
    public override void OnSubtitleChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
        {
            subtitleTextBlock!.Text = string.IsNullOrEmpty(titleTextBlock!.Text) ? string.Empty : newValue;
        }
    }

    #region Events & Callbacks

    /// <summary>
    /// Removes the four callbacks that UpdateVisual registered, passing the same method groups so
    /// that they match.
    /// </summary>
    protected override void OnUnloaded(object sender, RoutedEventArgs e)
    {
        base.OnUnloaded(sender, e);

        this.UnregisterPropertyChangedCallback(Control.BackgroundProperty, OnBackgroundPropertyChanged);
        this.UnregisterPropertyChangedCallback(Control.BorderBrushProperty, OnBorderBrushPropertyChanged);
        this.UnregisterPropertyChangedCallback(FrameworkElement.WidthProperty, OnSizePropertiesChanged);
        this.UnregisterPropertyChangedCallback(FrameworkElement.HeightProperty, OnSizePropertiesChanged);
    }

    private void OnBackgroundPropertyChanged(object sender, EventArgs e)
    {
        if (TemplateApplied) { BaseControl!.Background = Background; }
    }

    private void OnBorderBrushPropertyChanged(object sender, EventArgs e)
    {
        if (TemplateApplied) { BaseControl!.BorderBrush = BorderBrush; }
    }

    /// <summary>
    /// Copies the new size to both the grid and the Border, keeping the shadow the same size as the
    /// box.
    /// </summary>
    private void OnSizePropertiesChanged(object sender, EventArgs e)
    {
        if (TemplateApplied)
        {
            shadow!.Width = BaseControl!.Width = Width;
            shadow.Height = BaseControl.Height = Height;
        }
    }

    #endregion

}
