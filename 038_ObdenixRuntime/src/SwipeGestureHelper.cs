using System.Windows;
using System.Windows.Input;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Static helper class containing methods to detect swipe gestures.
    /// </summary>
    public static class SwipeGestureHelper
    {
        #region Öffentliche Methoden

        /// <summary>
        /// Detects the swipe direction by comparison of position data of two <see cref="TouchPoint"/> instances.
        /// </summary>
        /// <param name="startTouchPosition">The start position of the touch point.</param>
        /// <param name="endTouchPosition">The end position of the touch point.</param>
        /// <param name="minimumOffset">The minimum offset the touch point should move in either X or Y direction.</param>
        /// <returns>The <see cref="SwipeGestureDirection"/> detected.</returns>
        public static SwipeGestureDirection DetectSwipeGestureByPosition(TouchPoint startTouchPosition, TouchPoint endTouchPosition, int minimumOffset)
        {
            return DetectSwipeGestureByPosition(startTouchPosition.Position, endTouchPosition.Position, minimumOffset);
        }

        /// <summary>
        /// Detects the swipe direction by comparison of position data of two <see cref="Point"/> instances.
        /// </summary>
        /// <param name="startPosition">The start position of the touch point.</param>
        /// <param name="endPosition">The end position of the touch point.</param>
        /// <param name="minimumOffset">The minimum offset the touch point should move in either X or Y direction to be detected a s swipe gesture; 50 device-independent pixels when not given.</param>
        /// <returns>The <see cref="SwipeGestureDirection"/> detected.</returns>
        public static SwipeGestureDirection DetectSwipeGestureByPosition(Point startPosition, Point endPosition, int minimumOffset = 50)
        {
            // The axis with the larger movement decides the direction. Equal movement on both axes
            // gives Unknown.
            var absoluteX = Math.Abs(endPosition.X - startPosition.X);
            var absoluteY = Math.Abs(endPosition.Y - startPosition.Y);

            // More movement in X position.
            if (absoluteX > absoluteY)
            {
                // The offset must be strictly exceeded. With minimumOffset 50, a move of 50 gives
                // Unknown and a move of 51 counts as a swipe.
                if (absoluteX <= minimumOffset)
                {
                    // Too less movement for a swipe gesture.
                    return SwipeGestureDirection.Unknown;
                }

                // To the right.
                if (startPosition.X < endPosition.X)
                { 
                    return SwipeGestureDirection.Right;
                }

                // To the left.
                if (startPosition.X > endPosition.X)
                {
                    return SwipeGestureDirection.Left;
                }
            }

            // More movement in Y position.
            if (absoluteX < absoluteY)
            {
                if (absoluteY <= minimumOffset)
                {
                    // Too less movement for a swipe gesture.
                    return SwipeGestureDirection.Unknown;
                }

                // Downwards.
                if (startPosition.Y < endPosition.Y)
                {
                    return SwipeGestureDirection.Down;
                }

                // Upwards.
                if (startPosition.Y > endPosition.Y)
                {
                    return SwipeGestureDirection.Up;
                }
            }

            // No direction detected.
            return SwipeGestureDirection.Unknown;
        }

        #endregion
    }
}
