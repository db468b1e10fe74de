using Obdenix.Runtime.Controls;
using System.Windows;

namespace Obdenix.Runtime
{
    public enum FrameworkElementMoveTypes
    {
        /// <summary>
        /// MoveOut moves the current element away, and Overlay places the new one over it.
        /// </summary>
        MoveOut,
        Overlay
    }

    public enum FrameworkElementMoveDirections
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public enum FrameworkElementTransitions
    {
        /// <summary>
        /// None and Auto come first. After them each transition has a plain form and forms suffixed
        /// 2 and 3.
        /// </summary>
        None,
        Auto,
        FadeOver,
        FadeOver2,
        FadeOver3,

        Bounce,
        Bounce2,
        Bounce3,

        /// <summary>
        /// The directional forms name the edge the element comes from.
        /// </summary>
        BounceFromTop,
        BounceFromTop2,
        BounceFromTop3,
        BounceFromLeft,
        BounceFromLeft2,
        BounceFromLeft3,
        BounceFromRight,
        BounceFromRight2,
        BounceFromRight3,
        BounceFromBottom,
        BounceFromBottom2,
        BounceFromBottom3,

        MoveIn,
        MoveIn2,
        MoveIn3,

        MoveInFromTop,
        MoveInFromTop2,
        MoveInFromTop3,
        MoveInFromLeft,
        MoveInFromLeft2,
        MoveInFromLeft3,
        MoveInFromRight,
        MoveInFromRight2,
        MoveInFromRight3,
        MoveInFromBottom,
        MoveInFromBottom2,
        MoveInFromBottom3,

        /// <summary>
        /// The Over forms are separate from the In forms, in the same way as the move types MoveOut
        /// and Overlay.
        /// </summary>
        MoveOver,
        MoveOver2,
        MoveOver3,

        MoveOverFromTop,
        MoveOverFromTop2,
        MoveOverFromTop3,
        MoveOverFromLeft,
        MoveOverFromLeft2,
        MoveOverFromLeft3,
        MoveOverFromRight,
        MoveOverFromRight2,
        MoveOverFromRight3,
        MoveOverFromBottom,
        MoveOverFromBottom2,
        MoveOverFromBottom3,
    }
}
