using System.Windows;

namespace Obdenix.Runtime.Controls
{
    public enum ActivationAnimationType
    {
        /// <summary>
        /// None means the element appears without animation.
        /// </summary>
        None,
        FadeIn,
        PopIn
    }

    public enum DeactivationAnimationType
    {
        None,
        FadeOut
    }
}
