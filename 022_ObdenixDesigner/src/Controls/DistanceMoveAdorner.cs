/*
 * Adorner that hosts a single DistanceMoveChrome for one dragged control and forwards position
 * updates to it. Update passes x and y by reference so the chrome can snap them, and Dispose
 * disposes any such chrome in Visuals.
 */
using System.Windows;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls;

internal class DistanceMoveAdorner : DesignerAdorner
{
    private readonly DistanceMoveChrome _distanceChrome;

    public DistanceMoveAdorner(Designer designer, UIElement surface, DesignerControl control,
        BaselineCollection baselinesX, BaselineCollection baselinesY)
        : base(surface, designer)
    {
        _distanceChrome = new DistanceMoveChrome(control, baselinesX, baselinesY);

        Visuals.Add(_distanceChrome);
    }

    public void Update(ref double x, ref double y)
    {
        _distanceChrome.Update(ref x, ref y);
    }

    public void Dispose()
    {
        foreach (var item in Visuals)
        {
            if (item is DistanceMoveChrome distanceMoveChrome)
                distanceMoveChrome.Dispose();
        }
    }
}
