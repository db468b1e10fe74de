/*
 * Supplies the choices for a tile's TransitionEffect in the property grid by mapping each enum
 * member name to a readable label.
 */
using System.Collections.Generic;

namespace Obdenix.Designer.DataModels
{
    public class LiveTileInfoTransitionEffectItemsSource : StringListItemsSource
    {
        /// <summary>
        /// Keys come from the enum's ToString, so they equal the member names; for example
        /// MoveToLeft maps to "Move to left". A Dictionary initializer throws on a repeated key, so
        /// each entry needs a distinct member.
        /// </summary>
        private static readonly IDictionary<string, string> _sFormats = new Dictionary<string, string>
        {
            { LiveTileInfoTransitionEffects.None.ToString(), "None" },
            { LiveTileInfoTransitionEffects.Auto.ToString(), "Auto" },
            { LiveTileInfoTransitionEffects.Fade.ToString(), "Fade" },
            { LiveTileInfoTransitionEffects.Move.ToString(), "Move" },
            { LiveTileInfoTransitionEffects.MoveToLeft.ToString(), "Move to left" },
            { LiveTileInfoTransitionEffects.MoveToRight.ToString(), "Move to right" },
            { LiveTileInfoTransitionEffects.MoveToTop.ToString(), "Move to top" },
            { LiveTileInfoTransitionEffects.MoveToBottom.ToString(), "Move to bottom" },
            { LiveTileInfoTransitionEffects.Bounce.ToString(), "Bounce" },
            { LiveTileInfoTransitionEffects.BounceToLeft.ToString(), "Bounce to left" },
            { LiveTileInfoTransitionEffects.BounceToRight.ToString(), "Bounce to right" },
            { LiveTileInfoTransitionEffects.BounceToTop.ToString(), "Bounce to top" },
            { LiveTileInfoTransitionEffects.BounceToBottom.ToString(), "Bounce to bottom" },
        };

        /// <summary>
        /// Passes its own type name and the shared static map to StringListItemsSource, so every
        /// instance uses the same dictionary.
        /// </summary>
        public LiveTileInfoTransitionEffectItemsSource(): base(nameof(LiveTileInfoTransitionEffectItemsSource), _sFormats)
        {
        }
    }
}
