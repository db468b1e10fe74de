/*
 * An items control that shows a bitmap snapshot of its items while its ScrollViewer scrolls. On
 * the first scroll movement it renders the ItemsPresenter into an Image, shows it in the
 * ContentPresenter, and collapses the live items. Every ScrollChanged event restarts a 700 ms
 * timer. When the timer finally ticks, the live items return. _isScrolling and the shared timer
 * tie the event handler to the tick. OnApplyTemplate must run for the ScrollChanged subscription
 * to exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Obdenix.Runtime.Controls;

public class ScrollableItemsControl : TemplateItemsControl
{
    private ScrollViewer? _scrollViewer;
    private ContentPresenter? _contentPresenter;
    private ItemsPresenter? _itemsPresenter;
    private Image? _renderedImage;
    /// <summary>
    /// Set on the first movement of a burst and cleared on the tick, so each burst renders one
    /// snapshot.
    /// </summary>
    private bool _isScrolling;
    /// <summary>
    /// One reusable timer. Stop followed by Start restarts the full interval, which debounces the
    /// restore.
    /// </summary>
    private readonly DispatcherTimer _scrollTimer;

    public ScrollableItemsControl()
    {
        DefaultStyleKey = typeof(ScrollableItemsControl);
        _scrollTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(700)
        };
        _scrollTimer.Tick += ScrollTimer_Tick;
    }

    /// <summary>
    /// Both scroll bar properties default to Disabled and CanContentScroll to false. None has a
    /// change callback here.
    /// </summary>
    public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
        DependencyProperty.Register(
            nameof(VerticalScrollBarVisibility),
            typeof(ScrollBarVisibility),
            typeof(ScrollableItemsControl),
            new PropertyMetadata(ScrollBarVisibility.Disabled));

    public ScrollBarVisibility VerticalScrollBarVisibility
    {
        get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
        set => SetValue(VerticalScrollBarVisibilityProperty, value);
    }

    public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
        DependencyProperty.Register(
            nameof(HorizontalScrollBarVisibility),
            typeof(ScrollBarVisibility),
            typeof(ScrollableItemsControl),
            new PropertyMetadata(ScrollBarVisibility.Disabled));

    public ScrollBarVisibility HorizontalScrollBarVisibility
    {
        get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
        set => SetValue(HorizontalScrollBarVisibilityProperty, value);
    }

    public static readonly DependencyProperty CanContentScrollProperty =
        DependencyProperty.Register(
            nameof(CanContentScroll),
            typeof(bool),
            typeof(ScrollableItemsControl),
            new PropertyMetadata(false));

    public bool CanContentScroll
    {
        get => (bool)GetValue(CanContentScrollProperty);
        set => SetValue(CanContentScrollProperty, value);
    }


    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        
        _scrollViewer = GetTemplateChild("ScrollViewer") as ScrollViewer;
        _contentPresenter = GetTemplateChild("ContentPresenter") as ContentPresenter;
        _itemsPresenter = GetTemplateChild("ItemsPresenter") as ItemsPresenter;
        
        if (_scrollViewer != null)
        {
            _scrollViewer.ScrollChanged += OnScrollChanged;
        }
    }

    /// <summary>
    /// Adds nothing to the base behaviour.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();
    }

    /// <summary>
    /// ScrollChanged also fires for extent or viewport changes with no offset change. Those restart
    /// the timer but never start a snapshot.
    /// </summary>
    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (e.VerticalChange == 0 && e.HorizontalChange == 0)
        {
            _scrollTimer.Stop();
            _scrollTimer.Start();
            return;
        }
        
        if (!_isScrolling)
        {
            _isScrolling = true;
            RenderControlToImage();
        }

        // Each movement pushes the restore another 700 ms out, so continuous scrolling keeps the
        // snapshot on screen.
        _scrollTimer.Stop();
        _scrollTimer.Start(); 
    }

    /// <summary>
    /// Stopping first makes each tick a one-shot restore.
    /// </summary>
    private void ScrollTimer_Tick(object? sender, EventArgs e)
    {
        _scrollTimer.Stop();
        _isScrolling = false;
        RestoreControlFromImage();
    }

    /// <summary>
    /// All three parts are required. The bitmap is sized to the presenter's actual size truncated
    /// to whole pixels at 96 DPI, so 300.7 × 120.4 becomes 300 × 120.
    /// </summary>
    private void RenderControlToImage()
    {
        if (_scrollViewer == null || _contentPresenter == null || _itemsPresenter == null)
        {
            return;
        }

        var renderBitmap = new RenderTargetBitmap(
            (int)_itemsPresenter.ActualWidth,
            (int)_itemsPresenter.ActualHeight,
            96, 96,
            PixelFormats.Pbgra32);

        renderBitmap.Render(_itemsPresenter);

        _renderedImage = new Image { Source = renderBitmap };
        _contentPresenter.Content = _renderedImage;
        // Collapsing the live items leaves only the snapshot visible during the scroll.
        _itemsPresenter.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// This needs only the two presenters. It clears the snapshot content and shows the items
    /// again.
    /// </summary>
    private void RestoreControlFromImage()
    {
        if (_contentPresenter == null || _itemsPresenter == null)
        {
            return;
        }

        _contentPresenter!.Content = null;
        _itemsPresenter!.Visibility = Visibility.Visible;
    }
}
