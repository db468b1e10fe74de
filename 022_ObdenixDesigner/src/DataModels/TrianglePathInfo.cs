/*
 * Defines the triangle path shape. The constructor assigns fixed triangle geometry to Data, and
 * CloneOverride returns a new instance, so each clone gets that geometry before PathInfo copies
 * the style values.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [AssociatedVisual(typeof(TrianglePathItem))]
    [LocalizedDisplayName("_General_Triangle")]
    [DisplayIcon("pb_control_triangle")]
    internal class TrianglePathInfo : PathInfo
    {
        protected override object CloneOverride()
        {
            return new TrianglePathInfo();
        }

        public TrianglePathInfo()
        {
            Data = "M5396 1754l3923 6725c60,101 60,218 1,320 -58,102 -159,161 -277,161l-7846 0c-118,0 -219,-59 -277,-161 -59,-102 -59,-219 1,-320l3923 -6725c59,-101 159,-159 276,-159 117,0 217,58 276,159z";
        }
    }
}
