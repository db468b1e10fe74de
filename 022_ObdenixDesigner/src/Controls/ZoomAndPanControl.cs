using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Shows its content scaled by ContentScale and moved so that the content point
/// (ContentOffsetX, ContentOffsetY) sits at the top left of the view. The Designer finds it as the
/// "ZoomAndPanControl" part of its template.
/// </summary>
public class ZoomAndPanControl : ContentControl
{
    public static readonly DependencyProperty ContentScaleProperty =
        DependencyProperty.Register(nameof(ContentScale), typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(1.0, OnViewChanged, CoerceContentScale));

    public static readonly DependencyProperty MinContentScaleProperty =
        DependencyProperty.Register(nameof(MinContentScale), typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(0.1));

    public static readonly DependencyProperty MaxContentScaleProperty =
        DependencyProperty.Register(nameof(MaxContentScale), typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(10.0));

    public static readonly DependencyProperty ContentOffsetXProperty =
        DependencyProperty.Register(nameof(ContentOffsetX), typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(0.0, OnViewChanged));

    public static readonly DependencyProperty ContentOffsetYProperty =
        DependencyProperty.Register(nameof(ContentOffsetY), typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(0.0, OnViewChanged));

    private readonly ScaleTransform _scale = new ScaleTransform();
    private readonly TranslateTransform _translate = new TranslateTransform();

    public double ContentScale { get => (double)GetValue(ContentScaleProperty); set => SetValue(ContentScaleProperty, value); }
    public double MinContentScale { get => (double)GetValue(MinContentScaleProperty); set => SetValue(MinContentScaleProperty, value); }
    public double MaxContentScale { get => (double)GetValue(MaxContentScaleProperty); set => SetValue(MaxContentScaleProperty, value); }
    public double ContentOffsetX { get => (double)GetValue(ContentOffsetXProperty); set => SetValue(ContentOffsetXProperty, value); }
    public double ContentOffsetY { get => (double)GetValue(ContentOffsetYProperty); set => SetValue(ContentOffsetYProperty, value); }

    /// <summary>The size of the view in content units.</summary>
    private Size ContentViewportSize => new Size(ActualWidth / ContentScale, ActualHeight / ContentScale);

    public ZoomAndPanControl()
    {
        ClipToBounds = true;
    }

    protected override void OnContentChanged(object oldContent, object newContent)
    {
        base.OnContentChanged(oldContent, newContent);
        if (oldContent is UIElement oldElement)
        {
            oldElement.RenderTransform = Transform.Identity;
        }

        if (newContent is UIElement element)
        {
            element.RenderTransform = new TransformGroup { Children = { _scale, _translate } };
        }

        UpdateTransform();
    }

    /// <summary>Zooms about the centre of the view.</summary>
    public void ZoomTo(double contentScale)
    {
        var viewport = ContentViewportSize;
        ZoomAboutPoint(contentScale, new Point(ContentOffsetX + viewport.Width / 2, ContentOffsetY + viewport.Height / 2));
    }

    /// <summary>Zooms so that the content point stays where it is in the view.</summary>
    public void ZoomAboutPoint(double contentScale, Point contentZoomFocus)
    {
        var oldScale = ContentScale;
        ContentScale = contentScale;
        var ratio = oldScale / ContentScale;
        ContentOffsetX = contentZoomFocus.X - (contentZoomFocus.X - ContentOffsetX) * ratio;
        ContentOffsetY = contentZoomFocus.Y - (contentZoomFocus.Y - ContentOffsetY) * ratio;
    }

    /// <summary>Zooms so that the content rectangle fills the view, centred.</summary>
    public void ZoomTo(Rect contentRect)
    {
        if (contentRect.Width <= 0 || contentRect.Height <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
        {
            return;
        }

        ContentScale = Math.Min(ActualWidth / contentRect.Width, ActualHeight / contentRect.Height);
        SnapTo(new Point(contentRect.X + contentRect.Width / 2, contentRect.Y + contentRect.Height / 2));
    }

    public void AnimatedZoomTo(double contentScale) => ZoomTo(contentScale);

    public void AnimatedZoomTo(Rect contentRect) => ZoomTo(contentRect);

    /// <summary>Centres the view on the content point.</summary>
    public void SnapTo(Point contentPoint)
    {
        var viewport = ContentViewportSize;
        ContentOffsetX = contentPoint.X - viewport.Width / 2;
        ContentOffsetY = contentPoint.Y - viewport.Height / 2;
    }

    /// <summary>Moves the view by the given content distances.</summary>
    public void SnapContentOffsetRelativeTo(double verticalChange, double horizontalChange)
    {
        ContentOffsetX += horizontalChange;
        ContentOffsetY += verticalChange;
    }

    public void AnimatedSnapContentOffsetRelativeTo(double verticalChange, double horizontalChange) =>
        SnapContentOffsetRelativeTo(verticalChange, horizontalChange);

    private static object CoerceContentScale(DependencyObject d, object value)
    {
        var control = (ZoomAndPanControl)d;
        return Math.Max(control.MinContentScale, Math.Min(control.MaxContentScale, (double)value));
    }

    private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ZoomAndPanControl)d).UpdateTransform();

    private void UpdateTransform()
    {
        _scale.ScaleX = _scale.ScaleY = ContentScale;
        _translate.X = -ContentOffsetX * ContentScale;
        _translate.Y = -ContentOffsetY * ContentScale;
    }
}
