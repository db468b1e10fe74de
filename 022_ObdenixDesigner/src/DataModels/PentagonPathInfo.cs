/*
 * Defines the pentagon path shape. The constructor assigns fixed pentagon geometry to Data, and
 * CloneOverride returns a fresh instance, so each clone gets that geometry before PathInfo copies
 * the style values.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [AssociatedVisual(typeof(PentagonPathItem))]
    [LocalizedDisplayName("_General_Pentagon")]
    [DisplayIcon("pb_control_pentagon")]
    internal class PentagonPathInfo : PathInfo
    {
        protected override object CloneOverride()
        {
            return new PentagonPathInfo();
        }

        public PentagonPathInfo()
        {
            Data = @"M5315 1110l3785 2911c110,85 152,223 108,355l-1455 4365c-44,133 -163,219 -304,219l-4658 0c-140,0 -260,-86 -304,-219l-1455 -4365c-44,-132 -2,-270 108,-355l3785 -2911c117,-90 273,-90 390,0z";
        }
    }
}
