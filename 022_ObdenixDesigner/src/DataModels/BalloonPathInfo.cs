/*
 * A path shape element whose only own state is the fixed geometry string its constructor assigns,
 * while PathInfo supplies everything else.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [AssociatedVisual(typeof(BalloonPathItem))]
    [LocalizedDisplayName("_General_Balloon")]
    [DisplayIcon("pb_control_balloon")]
    class BalloonPathInfo : PathInfo
    {
        /// <summary>
        /// Cloning starts from a new instance of this exact type, which already holds the
        /// constructor's geometry.
        /// </summary>
        protected override object CloneOverride()
        {
            return new BalloonPathInfo();
        }

        public BalloonPathInfo()
            : base()
        {
            this.Data = "M5120 640c2474,0 4480,1576 4480,3520 0,911 -440,1740 -1162,2365 -108,93 -174,203 -206,341 -318,1393 -1486,2414 -3112,2414 213,-213 354,-475 449,-761 66,-198 37,-398 -84,-569 -120,-172 -298,-267 -507,-272 -2409,-59 -4338,-1611 -4338,-3518 0,-1944 2006,-3520 4480,-3520z";
        }
    }
}
