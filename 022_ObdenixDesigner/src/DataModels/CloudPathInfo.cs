/*
 * A path shape element that adds nothing to PathInfo except the fixed geometry string set when an
 * instance is built.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("_General_Cloud")]
    [DisplayIcon("pb_control_cloud")]
    [AssociatedVisual(typeof(CloudPathItem))]
    class CloudPathInfo : PathInfo
    {
        /// <summary>
        /// The clone begins as a fresh instance of this type, so it carries the same constructor
        /// geometry.
        /// </summary>
        protected override object CloneOverride()
        {
            return new CloudPathInfo();
        }

        public CloudPathInfo()
            : base()
        {
            this.Data = "M1920 4319c0,-1325 1075,-2399 2400,-2399 777,0 1492,375 1937,982 100,-15 201,-22 303,-22 1149,0 2080,931 2080,2080 0,11 0,21 0,32 572,292 960,888 960,1568 0,972 -788,1760 -1760,1760 -1707,0 -3413,0 -5120,0 -1149,0 -2080,-931 -2080,-2080 0,-861 525,-1606 1280,-1921z";
        }
    }
}
