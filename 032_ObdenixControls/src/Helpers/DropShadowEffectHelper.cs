/*
 * Builds a drop shadow whose offset and blur grow with depth at a fixed opacity of 0.6. Depth 4
 * gives ShadowDepth 2.5 and BlurRadius 15.
 */
using DropShadowEffect = System.Windows.Media.Effects.DropShadowEffect;

namespace Obdenix.Controls.Helpers
{
    public static class DropShadowEffectHelper
    {
        public static DropShadowEffect CreateDropShadowEffect(int shadowDepth)
        {
            return CreateDropShadowEffect((double)shadowDepth);
        }

        public static DropShadowEffect CreateDropShadowEffect(double shadowDepth)
        {
            return new DropShadowEffect
            {
                Opacity = 0.6,
                ShadowDepth = 0.5 + (shadowDepth / 2),
                BlurRadius = 5 + (2.5 * shadowDepth)
            };
        }
    }
}
