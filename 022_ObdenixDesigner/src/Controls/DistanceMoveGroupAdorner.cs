/*
 * Group version of the move adorner: it hosts one DistanceMoveGroupChrome built for an array of
 * controls and forwards x and y by reference, so the chrome can adjust the group's position.
 */
using System.Windows;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls;

internal class DistanceMoveGroupAdorner : DesignerAdorner
{
    private readonly DistanceMoveGroupChrome _distanceChrome;

    public DistanceMoveGroupAdorner(Designer designer, UIElement surface, DesignerControl[] controls,
        BaselineCollection baselinesX, BaselineCollection baselinesY)
        : base(surface, designer)
    {
        _distanceChrome = new DistanceMoveGroupChrome(controls, baselinesX, baselinesY);

        Visuals.Add(_distanceChrome);
    }

    public void Update(ref double x, ref double y)
    {
        _distanceChrome.Update(ref x, ref y);
    }
}
