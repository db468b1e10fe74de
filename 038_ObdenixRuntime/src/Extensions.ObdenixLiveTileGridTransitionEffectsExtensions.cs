/*
 * Translates the tile grid's transition setting into the FrameworkElementTransitions value used to
 * animate tile content. Directional settings are inverted in name: an effect moving toward one
 * edge maps to a transition that enters from the opposite edge, so MoveToLeft becomes
 * MoveInFromRight2. Any value not listed in the switch falls back to FadeOver2.
 */
using Obdenix.Runtime.Controls;


namespace Obdenix.Runtime
{
    static class ObdenixLiveTileGridTransitionEffectsExtensions
    {
        public static FrameworkElementTransitions ToFrameworkElementTransitions(this ObdenixLiveTileGridTransitionEffects value)
        {
            switch (value)
            {
                case ObdenixLiveTileGridTransitionEffects.None: { return FrameworkElementTransitions.None; }
                case ObdenixLiveTileGridTransitionEffects.Auto: { return FrameworkElementTransitions.Auto; }

                case ObdenixLiveTileGridTransitionEffects.Fade: { return FrameworkElementTransitions.FadeOver2; }
                case ObdenixLiveTileGridTransitionEffects.Move: { return FrameworkElementTransitions.MoveIn2; }

                // Content that moves to the left must come in from the right edge. The same
                // opposite-edge rule holds for the three cases below and for the directional
                // bounce group.
                case ObdenixLiveTileGridTransitionEffects.MoveToLeft: { return FrameworkElementTransitions.MoveInFromRight2; }
                case ObdenixLiveTileGridTransitionEffects.MoveToRight: { return FrameworkElementTransitions.MoveInFromLeft2; }
                case ObdenixLiveTileGridTransitionEffects.MoveToTop: { return FrameworkElementTransitions.MoveInFromBottom2; }
                case ObdenixLiveTileGridTransitionEffects.MoveToBottom: { return FrameworkElementTransitions.MoveInFromTop2; }

                case ObdenixLiveTileGridTransitionEffects.Bounce: { return FrameworkElementTransitions.Bounce2; }

                case ObdenixLiveTileGridTransitionEffects.BounceToLeft: { return FrameworkElementTransitions.BounceFromRight2; }
                case ObdenixLiveTileGridTransitionEffects.BounceToRight: { return FrameworkElementTransitions.BounceFromLeft2; }
                case ObdenixLiveTileGridTransitionEffects.BounceToTop: { return FrameworkElementTransitions.BounceFromBottom2; }
                case ObdenixLiveTileGridTransitionEffects.BounceToBottom: { return FrameworkElementTransitions.BounceFromTop2; }
            }

            // Reached for enum values without a case, such as a value cast from an out-of-range
            // integer, giving a fade instead of an exception.
            return FrameworkElementTransitions.FadeOver2;
        }
    }
}
