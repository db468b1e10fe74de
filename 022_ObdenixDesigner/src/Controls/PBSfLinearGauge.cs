/*
 * Fits a linear gauge to its layout slot. When measured with a finite positive size, the main
 * scale's bar becomes as long as the longer side and the other side shrinks to the bar's
 * thickness. BarWidth changes on the SfLinearGauge returned by UIHelpers.TryFindParent re-run
 * measure through a callback added on template application and removed on Unloaded.
 */
using Obdenix.Controls.Helpers;
using Syncfusion.UI.Xaml.Gauges;
using System.Windows;
using System.Windows.Controls;
using System;

namespace Obdenix.Designer.Controls;
internal class PBSfLinearGauge : Syncfusion.UI.Xaml.Gauges.SfLinearGauge
{
    public PBSfLinearGauge()
    {
        this.Loaded += OnLoaded;
        this.Unloaded += OnUnloaded;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        var gauge = UIHelpers.TryFindParent<SfLinearGauge>(this);
        gauge.RegisterPropertyChangedCallback(SfGauge.BarWidthProperty, OnObservedPropertyChanged);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        if (!Double.IsNaN(availableSize.Width) && !Double.IsInfinity(availableSize.Width) &&
            !Double.IsNaN(availableSize.Height) && !Double.IsInfinity(availableSize.Height) &&
             availableSize.Width > 0 && availableSize.Height > 0)
        {
            // Example: 300×40 sets ScaleBarLength 300 and measures the base with 300 ×
            // ScaleBarSize, while 40×300 gives ScaleBarSize × 300. The minimum sizes are then
            // cleared so they cannot keep the gauge larger than this.
            MainScale.ScaleBarLength = Math.Max(availableSize.Width, availableSize.Height);

            if (availableSize.Width >= availableSize.Height)
            {
                availableSize = new Size(availableSize.Width, MainScale.ScaleBarSize);
            }
            else
            {
                availableSize = new Size(MainScale.ScaleBarSize, availableSize.Height);
            }

            MinWidth = 0;
            MinHeight = 0;
        }

        return base.MeasureOverride(availableSize);
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        return base.ArrangeOverride(arrangeBounds);
    }

    protected virtual void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (Orientation == Orientation.Vertical) // horizontal modus still ok
        {
            MinWidth = 0;

            if (MainScale != null)
            {
                MainScale.MinWidth = 0;
            }
        }
    }

    protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
    {
        var gauge = UIHelpers.TryFindParent<SfLinearGauge>(this);
        gauge.UnregisterPropertyChangedCallback(SfGauge.BarWidthProperty, OnObservedPropertyChanged);
    }

    protected virtual void OnObservedPropertyChanged(object sender, EventArgs e)
    {
        InvalidateMeasure();
    }
}
