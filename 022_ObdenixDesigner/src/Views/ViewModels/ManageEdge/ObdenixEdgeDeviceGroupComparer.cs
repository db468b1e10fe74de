namespace Obdenix.Designer.Views.ViewModels.ManageEdge;
using System;
using System.Collections;
using Obdenix.Designer.Core;

// sort for ObdenixEdgeDevice class
// by GroupOrder, if property GroupOrder is not null or blank

internal class ObdenixEdgeDeviceGroupComparer : IComparer
{
    /// <summary>
    /// Compares two ObdenixEdgeDevice items by their GroupOrder, parsed as a whole number. When
    /// either item has no GroupOrder, the pair counts as equal. For example, "2" against "10"
    /// gives -1.
    /// </summary>
    int IComparer.Compare(object a, object b)
    {
        ObdenixEdgeDevice c = (ObdenixEdgeDevice)a;
        ObdenixEdgeDevice d = (ObdenixEdgeDevice)b;
        if (string.IsNullOrEmpty(c.GroupOrder) || string.IsNullOrEmpty(d.GroupOrder))
        { return 0; }
        if (Convert.ToInt32(c.GroupOrder) > Convert.ToInt32(d.GroupOrder))
        { return 1; }
        if (Convert.ToInt32(c.GroupOrder) < Convert.ToInt32(d.GroupOrder))
        { return -1; }
        else
        { return 0; }
    }
}
