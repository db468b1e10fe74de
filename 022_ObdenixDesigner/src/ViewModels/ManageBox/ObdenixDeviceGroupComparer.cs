/*
 * Orders devices by their GroupOrder text read as an invariant-culture integer, so a missing or
 * non-numeric value counts as group 0; "abc" therefore sorts level with "0" and after "-1".
 */
using Obdenix.Designer.Core;
using System;
using System.Collections;
using System.Globalization;

namespace Obdenix.Designer.ViewModels.ManageBox
{
    internal class ObdenixDeviceGroupComparer : IComparer
    {
        int IComparer.Compare(object a, object b)
        {
            ObdenixDevice pb1 = (ObdenixDevice)a;
            ObdenixDevice pb2 = (ObdenixDevice)b;

            if (!int.TryParse(pb1.GroupOrder, NumberStyles.Integer, CultureInfo.InvariantCulture, out int grOrder1))
            {
                grOrder1 = 0;
            }

            if (!int.TryParse(pb2.GroupOrder, NumberStyles.Integer, CultureInfo.InvariantCulture, out int grOrder2))
            {
                grOrder2 = 0;
            }
            // Ascending order: "2" against "10" yields a negative result, so 2 comes first
            // numerically rather than by text.
            return grOrder1.CompareTo(grOrder2);
        }
    }
}
