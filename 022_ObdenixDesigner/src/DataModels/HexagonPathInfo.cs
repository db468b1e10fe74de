/*
 * A path shape element defined only by the geometry string its constructor sets, with all other
 * behaviour inherited from PathInfo.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [AssociatedVisual(typeof(HexagonPathItem))]
    [LocalizedDisplayName("_General_Hexagon")]
    [DisplayIcon("pb_control_hexagon")]
    class HexagonPathInfo : PathInfo
    {
        /// <summary>
        /// Returns a new instance of this type for cloning, already holding the constructor's
        /// geometry.
        /// </summary>
        protected override object CloneOverride()
        {
            return new HexagonPathInfo();
        }

        public HexagonPathInfo()
            : base()
        {
            this.Data = "M5280 778l3520 2033c102,58 160,159 160,277l0 4064c0,118 -58,219 -160,277l-3520 2033c-102,58 -218,58 -320,0l-3520 -2033c-102,-58 -160,-159 -160,-277l0 -4064c0,-118 58,-219 160,-277l3520 -2033c102,-58 218,-58 320,0z";
        }
    }
}
