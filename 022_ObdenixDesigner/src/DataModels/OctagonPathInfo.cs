/*
 * A path shape element whose own content is the fixed geometry string assigned in its constructor,
 * with PathInfo providing the rest.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [AssociatedVisual(typeof(OctagonPathItem))]
    [LocalizedDisplayName("_General_Octagon")]
    [DisplayIcon("pb_control_octagon")]
    class OctagonPathInfo : PathInfo
    {
        /// <summary>
        /// Cloning creates a new instance of this type, which starts with the constructor's
        /// geometry.
        /// </summary>
        protected override object CloneOverride()
        {
            return new OctagonPathInfo();
        }

        public OctagonPathInfo()
            : base()
        {
            this.Data = "M3662 1280l2916 0c88,0 164,31 226,94l2062 2062c63,62 94,138 94,226l0 2916c0,88 -31,164 -94,226l-2062 2062c-62,63 -138,94 -226,94l-2916 0c-88,0 -164,-31 -226,-94l-2062 -2062c-63,-62 -94,-138 -94,-226l0 -2916c0,-88 31,-164 94,-226l2062 -2062c62,-63 138,-94 226,-94z";
        }
    }
}
