/*
 * Extension helpers for WPF FrameworkElements that collect named or grouped elements, run
 * animations defined by strings, and swap one visible element for another with an instant switch,
 * a cross-fade or a slide. AnimateToNextAsync turns each transition value into a duration, a move
 * type, a direction and an easing function, drawing some of them at random, and passes them to the
 * move or fade methods. Those methods show the incoming element at once and animate it with
 * AnimationHelper. The outgoing element is hidden and reset from a completion callback. The Task
 * variants complete a TaskCompletionSource from those same callbacks. ResetElementProperties and
 * ResetElementZIndex are the shared steps that restore opacity, transform and visibility and set
 * the drawing order. GetObdenixDisplayName builds a readable label for an element through
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;

namespace Obdenix.Runtime
{
    using Obdenix.Runtime.Controls;
    using System.Data.Common;

    /// <summary>
    /// Holds no state of its own: every member is static and works only on the elements and
    /// arguments passed in, plus attached properties read through ObdenixXaml and the page reached
    /// through RuntimePage.Current.
    /// </summary>
    internal static class FrameworkElementExtensions
    {
        /// <summary>
        /// Base transition length in milliseconds, used by the transition values that have no
        /// number suffix.
        /// </summary>
        public const double DefaultDuration = 350.0;
        /// <summary>
        /// Twice the base length (700 ms), used by the transition values ending in 2 and by Auto.
        /// </summary>
        public const double DefaultDuration2 = 700.0;
        /// <summary>
        /// Three times the base length (1050 ms), used by the transition values ending in 3.
        /// </summary>
        public const double DefaultDuration3 = 1050.0;

        #region Methods

        /// <summary>
        /// Lazily yields the element itself when it has a name, then the named FrameworkElements
        /// below it, as far as its ObdenixXaml name search setting allows. Nothing is read until
        /// the sequence is enumerated, so the tree is walked at that time and not when the method
        /// is called.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetNamedChildren(this FrameworkElement value)
        {
            // A null root gives an empty sequence rather than an exception.
            if (value == null)
                yield break;

            // The root comes first, ahead of any child that passes the filter.
            if (!value.Name.IsNullOrEmpty())
                yield return value;

            // The attached setting chooses the source: Root looks at what GetChildrenBasedOn
            // returns, All looks at what GetDescendentsBasedOn returns, and any other value yields
            // only the root.
            var search = ObdenixXaml.GetNameSearch(value);

            if (search == ObdenixXamlNameSearch.Root)
            {
                // Only children with a non-empty Name pass, and unnamed ones are dropped from the
                // result.
                foreach (var child in value.GetChildrenBasedOn<FrameworkElement>())
                    if (!child.Name.IsNullOrEmpty())
                        yield return child;
            }
            else if (search == ObdenixXamlNameSearch.All)
            {
                // Same name filter, applied to the set that GetDescendentsBasedOn returns instead.
                foreach (var child in value.GetDescendentsBasedOn<FrameworkElement>())
                    if (!child.Name.IsNullOrEmpty())
                        yield return child;
            }
        }

        /// <summary>
        /// Lazily yields the element and the elements GetChildrenBasedOn returns whose ObdenixXaml
        /// group is above zero. A group of zero or less counts as ungrouped here.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetGroupedChildren(this FrameworkElement value)
        {
            // A null root gives an empty sequence.
            if (value == null)
                yield break;

            // The root is checked with the same rule and, when grouped, comes first.
            if (ObdenixXaml.GetGroup(value) > 0)
                yield return value;

            foreach (var child in value.GetChildrenBasedOn<FrameworkElement>())
                if (ObdenixXaml.GetGroup(child) > 0)
                    yield return child;
        }

        /// <summary>
        /// Narrows GetGroupedChildren to elements whose group equals parentGroup or appears in
        /// subgroups. Example: parentGroup 2 with subgroups 5 and 7 keeps elements in groups 2, 5
        /// and 7 and drops one in group 3. Only groups above zero reach this filter, so a
        /// parentGroup of zero or below matches nothing on its own.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetGroupedChildren(this FrameworkElement value, int parentGroup, params int[] subgroups)
        {
            foreach (var child in value.GetGroupedChildren())
            {
                // The group is read again from the attached property for each element, because the
                // base sequence yields only the elements and not their groups.
                var g = ObdenixXaml.GetGroup(child);
                if (g <= 0)
                    continue;
                // subgroups is a params array, so a call with no subgroups matches parentGroup
                // only.
                if (g == parentGroup || subgroups.Contains(g))
                    yield return child;
            }
        }
       
        /// <summary>
        /// Runs the element's own stored animation once, with the ManualByScript trigger.
        /// </summary>
        public static void Animate(this FrameworkElement value)
        {
            value.Animate(1);
        }

        /// <summary>
        /// Same as the parameterless form but with a repeat count, and the trigger is fixed to
        /// ManualByScript.
        /// </summary>
        public static void Animate(this FrameworkElement value, int repeat)
        {
            value.Animate(AnimationTriggerTypes.ManualByScript, repeat);
        }

        /// <summary>
        /// Reads the animation string stored on the element through ObdenixXaml and passes it on. A
        /// null element returns before anything is read.
        /// </summary>
        public static void Animate(this FrameworkElement value, AnimationTriggerTypes trigger, int repeat)
        {
            if (value == null)
                return;

            // Find the animation string in the control and animate it
            var animationString = ObdenixXaml.GetAnimation(value);
            // A null string read from the element falls through to the theme's default animation
            // in the string overload.
            value.Animate(animationString, trigger, repeat);
        }

        /// <summary>
        /// Runs the given animation string once with the ManualByScript trigger.
        /// </summary>
        public static void Animate(this FrameworkElement value, string animationStringDefinition)
        {
            value.Animate(animationStringDefinition, AnimationTriggerTypes.ManualByScript, 1);
        }

        /// <summary>
        /// Runs the given animation string the given number of times with the ManualByScript
        /// trigger.
        /// </summary>
        public static void Animate(this FrameworkElement value, string animationStringDefinition, int repeat)
        {
            value.Animate(animationStringDefinition, AnimationTriggerTypes.ManualByScript, repeat);
        }

        /// <summary>
        /// Core of the Animate overloads. The work goes to DispatcherHelper.Run as an async lambda,
        /// so this method returns without waiting for the animation. A usable string runs its
        /// animation set repeat times. A null, unparsable or empty string runs the theme default
        /// set once, ignoring repeat. A definition of type None runs nothing.
        /// </summary>
        public static void Animate(this FrameworkElement value, string animationStringDefinition, AnimationTriggerTypes trigger, int repeat)
        {
            DispatcherHelper.Run(async () =>
            {
                // The null check sits inside the lambda, so a null element still reaches
                // DispatcherHelper.Run and then does nothing there.
                if (value == null)
                    return;

                // use the given animation string -OR- use the default moving animation (default-animation)
                if (animationStringDefinition != null)
                {
                    // Check if animation string is valid
                    var definition = CustomAnimationConverter.FromStringRepresentation(animationStringDefinition);
                    // A null definition means the string could not be parsed, and it is handled
                    // below like an empty set.
                    if (definition != null)
                    {
                        // do not animate NoAnimation definitions
                        if (definition.Type == CustomAnimationTypes.None)
                            return;

                        // Only a set with entries is run here, and an empty set drops through to
                        // the default.
                        if (definition.AnimationSet.Count > 0)
                        {
                            // Awaited inside the lambda, and the return after it keeps the default
                            // animation from also running.
                            await definition.AnimationSet.RunAnimationsAsync(value, repeat);
                            return;
                        }
                    }

                    // not a valid or an empty animation definition --> try to use the default animation
                    animationStringDefinition = null;
                }

                // Reached either with a string that was null from the start or after an invalid or
                // empty definition cleared it. The default set runs with a fixed count of one.
                if (animationStringDefinition == null)
                {
                    // use the default animation of the current theme
                    await CustomAnimationSet.CreateDefaultSet().RunAnimationsAsync(value, 1);
                }
            });

        }

        /// <summary>
        /// Passes the element to CustomAnimationSet.Stop to stop its animations. Nothing else on
        /// the element is changed here.
        /// </summary>
        public static void StopAnimation(this FrameworkElement value)
        {
            CustomAnimationSet.Stop(value);
        }

        #endregion

        #region Animation

        /// <summary>
        /// Turns a transition value into one call of the switch, fade or move methods and returns
        /// that call's task. Each family comes in three lengths taken from the Default constants;
        /// for example, FadeOver2 fades over 700 ms. The direction passed is the way the outgoing
        /// element travels, so MoveInFromTop passes Bottom: prev slides down while next starts one
        /// height above and comes down into place. Values without a branch complete at once with
        /// false. elements, when given, is used only to set the drawing order.
        /// </summary>
        public static Task<bool> AnimateToNextAsync(this FrameworkElement prev, FrameworkElement next, FrameworkElementTransitions transition, IList elements = null)
        {
            // None swaps visibility immediately, with no animation.
            if (transition == FrameworkElementTransitions.None)
                return SwitchToNextAsync(prev, next);

            // Auto draws everything at random: MoveOut or Overlay, one of four directions, and
            // either no easing or an elastic ease, always with the 700 ms length.
            if (transition == FrameworkElementTransitions.Auto)
            {
                // With limits 5000 and 10000, a draw from 0 to 5000 picks MoveOut and a draw from
                // 5001 to 9999 picks Overlay.
                var moveType = GetRandomValueOf(10000, new int[] {5000,10000}, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveTypes.Overlay);
                // Four ranges of about a quarter each. For example, a draw of 6000 is above 5000
                // but not above 7500, so Right is chosen.
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                // The first choice is null, meaning no easing function is handed on to
                // AnimationHelper.
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, null, new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, moveType, moveDirection, easingFunction, elements, DefaultDuration2);
            }

            // The FadeOver values fade prev out and next in at the same time, over 350, 700 or
            // 1050 ms.
            if (transition == FrameworkElementTransitions.FadeOver)
                return AnimateToNextWithFadeAnimationAsync(prev, next, DefaultDuration);

            if (transition == FrameworkElementTransitions.FadeOver2)
                return AnimateToNextWithFadeAnimationAsync(prev, next, DefaultDuration2);

            if (transition == FrameworkElementTransitions.FadeOver3)
                return AnimateToNextWithFadeAnimationAsync(prev, next, DefaultDuration3);

            // MoveIn values slide both elements in a random direction: prev moves out of view
            // while next moves into its place.
            if (transition == FrameworkElementTransitions.MoveIn)
            {
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, moveDirection, null, elements, DefaultDuration);
            }

            if (transition == FrameworkElementTransitions.MoveIn2)
            {
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, moveDirection, null, elements, DefaultDuration2);
            }

            if (transition == FrameworkElementTransitions.MoveIn3)
            {
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, moveDirection, null, elements, DefaultDuration3);
            }

            // Fixed-direction MoveIn values. The direction names the side prev leaves by, which is
            // opposite to the side next enters from.
            if (transition == FrameworkElementTransitions.MoveInFromTop)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Bottom, null, elements, DefaultDuration);

            if (transition == FrameworkElementTransitions.MoveInFromTop2)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Bottom, null, elements, DefaultDuration2);

            if (transition == FrameworkElementTransitions.MoveInFromTop3)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Bottom, null, elements, DefaultDuration3);

            if (transition == FrameworkElementTransitions.MoveInFromLeft)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Right, null, elements, DefaultDuration);

            if (transition == FrameworkElementTransitions.MoveInFromLeft2)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Right, null, elements, DefaultDuration2);

            if (transition == FrameworkElementTransitions.MoveInFromLeft3)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Right, null, elements, DefaultDuration3);

            if (transition == FrameworkElementTransitions.MoveInFromRight)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Left, null, elements, DefaultDuration);

            if (transition == FrameworkElementTransitions.MoveInFromRight2)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Left, null, elements, DefaultDuration2);

            if (transition == FrameworkElementTransitions.MoveInFromRight3)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Left, null, elements, DefaultDuration3);

            if (transition == FrameworkElementTransitions.MoveInFromBottom)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Top, null, elements, DefaultDuration);

            if (transition == FrameworkElementTransitions.MoveInFromBottom2)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Top, null, elements, DefaultDuration2);

            if (transition == FrameworkElementTransitions.MoveInFromBottom3)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveDirections.Top, null, elements, DefaultDuration3);

            // MoveOver values use Overlay: only next moves, sliding over prev, and prev is hidden
            // once the slide ends.
            if (transition == FrameworkElementTransitions.MoveOver)
            {
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, moveDirection, null, elements, DefaultDuration);
            }

            if (transition == FrameworkElementTransitions.MoveOver2)
            {
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, moveDirection, null, elements, DefaultDuration2);
            }

            if (transition == FrameworkElementTransitions.MoveOver3)
            {
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, moveDirection, null, elements, DefaultDuration3);
            }

            // Fixed-direction MoveOver values, using the same opposite-side mapping as the
            // MoveInFrom values.
            if (transition == FrameworkElementTransitions.MoveOverFromTop)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Bottom, null, elements, DefaultDuration);

            if (transition == FrameworkElementTransitions.MoveOverFromTop2)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Bottom, null, elements, DefaultDuration2);

            if (transition == FrameworkElementTransitions.MoveOverFromTop3)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Bottom, null, elements, DefaultDuration3);

            if (transition == FrameworkElementTransitions.MoveOverFromLeft)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Right, null, elements, DefaultDuration);

            if (transition == FrameworkElementTransitions.MoveOverFromLeft2)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Right, null, elements, DefaultDuration2);

            if (transition == FrameworkElementTransitions.MoveOverFromLeft3)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Right, null, elements, DefaultDuration3);

            if (transition == FrameworkElementTransitions.MoveOverFromRight)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Left, null, elements, DefaultDuration);

            if (transition == FrameworkElementTransitions.MoveOverFromRight2)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Left, null, elements, DefaultDuration2);

            if (transition == FrameworkElementTransitions.MoveOverFromRight3)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Left, null, elements, DefaultDuration3);

            if (transition == FrameworkElementTransitions.MoveOverFromBottom)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Top, null, elements, DefaultDuration);

            if (transition == FrameworkElementTransitions.MoveOverFromBottom2)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Top, null, elements, DefaultDuration2);

            if (transition == FrameworkElementTransitions.MoveOverFromBottom3)
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Top, null, elements, DefaultDuration3);

            // Bounce values are overlays with a random direction and a random choice between a
            // bounce ease and an elastic ease, both with EaseOut.
            if (transition == FrameworkElementTransitions.Bounce)
            {
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, moveDirection, easingFunction, elements, DefaultDuration);
            }

            if (transition == FrameworkElementTransitions.Bounce2)
            {
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, moveDirection, easingFunction, elements, DefaultDuration2);
            }

            if (transition == FrameworkElementTransitions.Bounce3)
            {
                var moveDirection = GetRandomValueOf(10000, new int[] { 2500, 5000, 7500, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right, FrameworkElementMoveDirections.Bottom);
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, moveDirection, easingFunction, elements, DefaultDuration3);
            }

            // Fixed-direction Bounce values still draw the easing function at random; only the
            // direction is fixed.
            if (transition == FrameworkElementTransitions.BounceFromTop)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Bottom, easingFunction, elements, DefaultDuration);
            }

            if (transition == FrameworkElementTransitions.BounceFromTop2)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Bottom, easingFunction, elements, DefaultDuration2);
            }

            if (transition == FrameworkElementTransitions.BounceFromTop3)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Bottom, easingFunction, elements, DefaultDuration3);
            }

            if (transition == FrameworkElementTransitions.BounceFromLeft)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Right, easingFunction, elements, DefaultDuration);
            }

            if (transition == FrameworkElementTransitions.BounceFromLeft2)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Right, easingFunction, elements, DefaultDuration2);
            }

            if (transition == FrameworkElementTransitions.BounceFromLeft3)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Right, easingFunction, elements, DefaultDuration3);
            }

            if (transition == FrameworkElementTransitions.BounceFromRight)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Left, easingFunction, elements, DefaultDuration);
            }

            if (transition == FrameworkElementTransitions.BounceFromRight2)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Left, easingFunction, elements, DefaultDuration2);
            }

            if (transition == FrameworkElementTransitions.BounceFromRight3)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Left, easingFunction, elements, DefaultDuration3);
            }

            if (transition == FrameworkElementTransitions.BounceFromBottom)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Top, easingFunction, elements, DefaultDuration);
            }

            if (transition == FrameworkElementTransitions.BounceFromBottom2)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Top, easingFunction, elements, DefaultDuration2);
            }

            if (transition == FrameworkElementTransitions.BounceFromBottom3)
            {
                var easingFunction = GetRandomValueOf<EaseFunction>(10000, new int[] { 5000, 10000 }, new BounceEaseFunction(EasingMode.EaseOut, 2, 4.0), new ElasticEaseFunction(EasingMode.EaseOut, 2, 4.0));
                return AnimateToNextWithMoveAnimationAsync(prev, next, FrameworkElementMoveTypes.Overlay, FrameworkElementMoveDirections.Top, easingFunction, elements, DefaultDuration3);
            }

            // Fallback for transition values without a branch: the returned task already holds
            // false and neither element is touched.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Instant swap. prev is hidden only when it is currently Visible, so a Collapsed element
        /// stays Collapsed. next is always made Visible. Each element that gets changed also
        /// receives full opacity and no RenderTransform through ResetElementProperties. Either
        /// argument may be null.
        /// </summary>
        public static void SwitchToNext(this FrameworkElement prev, FrameworkElement next)
        {
            if (prev != null && prev.Visibility == Visibility.Visible)
                ResetElementProperties(prev, Visibility.Hidden);

            if (next != null)
                ResetElementProperties(next, Visibility.Visible);
        }

        /// <summary>
        /// Task form of SwitchToNext. The swap runs synchronously, so the returned task is already
        /// complete when the method returns. It holds true on success, or the thrown exception
        /// instead of throwing it to the caller. Because this is called as a static method, prev
        /// may be null.
        /// </summary>
        public static Task<bool> SwitchToNextAsync(this FrameworkElement prev, FrameworkElement next)
        {
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                prev.SwitchToNext(next);
                tcs.TrySetResult(true);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Slide with both the move type and the direction drawn at random. This overload uses its
        /// own direction ranges: 0 to 3000 gives Top, 3001 to 6000 gives Bottom, 6001 to 8000 gives
        /// Left, and the rest gives Right. It returns nothing, so callers get no signal when the
        /// slide ends.
        /// </summary>
        public static void AnimateToNextWithMoveAnimation(this FrameworkElement prev, FrameworkElement next, EaseFunction easingFunction, IList elements = null, double durationInMilliseconds = 1000.0)
        {
            var moveType = GetRandomValueOf(10000, new int[] { 5000, 10000 }, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveTypes.Overlay);
            var moveDirection = GetRandomValueOf(10000, new int[] { 3000, 6000, 8000, 10000 }, FrameworkElementMoveDirections.Top, FrameworkElementMoveDirections.Bottom, FrameworkElementMoveDirections.Left, FrameworkElementMoveDirections.Right);
            prev.AnimateToNextWithMoveAnimation(next, moveType, moveDirection, easingFunction, elements, durationInMilliseconds);
        }


        /// <summary>
        /// Fixed direction with a random move type, MoveOut for draws up to 5000 and Overlay above,
        /// followed by the same work as the full overload.
        /// </summary>
        public static void AnimateToNextWithMoveAnimation(this FrameworkElement prev, FrameworkElement next, FrameworkElementMoveDirections moveDirection, EaseFunction easingFunction, IList elements = null, double durationInMilliseconds = 1000.0)
        {
            var moveType = GetRandomValueOf(10000, new int[] { 5000, 10000 }, FrameworkElementMoveTypes.MoveOut, FrameworkElementMoveTypes.Overlay);
            prev.AnimateToNextWithMoveAnimation(next, moveType, moveDirection, easingFunction, elements, durationInMilliseconds);
        }

        /// <summary>
        /// Slide without a task. next is shown first, then AnimationHelper moves it from one full
        /// width or height of prev away back to 0. In MoveOut, prev moves the same distance the
        /// other way at the same time. prev is hidden and reset from a completion callback.
        /// Example: Left with a prev 800 wide moves prev from 0 to -800 and next from 800 to 0.
        /// Distances come from prev's ActualWidth and ActualHeight, so a prev that has not been
        /// measured gives 0 and no visible movement.
        /// </summary>
        public static void AnimateToNextWithMoveAnimation(this FrameworkElement prev, FrameworkElement next, FrameworkElementMoveTypes  moveType, FrameworkElementMoveDirections moveDirection, EaseFunction easingFunction, IList elements = null, double durationInMilliseconds = 1000.0)
        {
            // An overlay moves only next and leaves prev in place until the end. When next is a
            // Panel with a transparent solid background, prev would stay visible through it, so
            // the move is turned into MoveOut.
            if (moveType == FrameworkElementMoveTypes.Overlay)
            {
                var targetPanel = next as Panel;
                if (targetPanel != null)
                {
                    var brush = targetPanel.Background as SolidColorBrush;
                    if (brush != null && brush.Color == Colors.Transparent)
                    {
                        moveType = FrameworkElementMoveTypes.MoveOut;
                    }
                }
            }

            // The Z-order is changed only when a non-empty list is given. Otherwise the existing
            // order decides which element draws on top.
            if ((elements != null ? elements.Count : 0) > 0)
            {
                ResetElementZIndex(elements, prev, next);
            }

            // next is reset and shown before either animation starts, so it is visible from the
            // first frame of the move.
            ResetElementProperties(next, Visibility.Visible);
            if (moveType == FrameworkElementMoveTypes.MoveOut)
            {
                if (moveDirection == FrameworkElementMoveDirections.Top)
                {
                    // Only prev's animation carries the callback that hides it, and the end of
                    // next's animation changes nothing.
                    AnimationHelper.MoveY(prev, 0.0, -prev.ActualHeight, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                    AnimationHelper.MoveY(next, prev.ActualHeight, 0.0, durationInMilliseconds, 0.0, easingFunction, null);
                }
                else if (moveDirection == FrameworkElementMoveDirections.Bottom)
                {
                    AnimationHelper.MoveY(prev, 0.0, prev.ActualHeight, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                    AnimationHelper.MoveY(next, -prev.ActualHeight, 0.0, durationInMilliseconds, 0.0, easingFunction);
                }
                else if (moveDirection == FrameworkElementMoveDirections.Left)
                {
                    AnimationHelper.MoveX(prev, 0.0, -prev.ActualWidth, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                    AnimationHelper.MoveX(next, prev.ActualWidth, 0.0, durationInMilliseconds, 0.0, easingFunction);
                }
                else if (moveDirection == FrameworkElementMoveDirections.Right)
                {
                    AnimationHelper.MoveX(prev, 0.0, prev.ActualWidth, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                    AnimationHelper.MoveX(next, -prev.ActualWidth, 0.0, durationInMilliseconds, 0.0, easingFunction);
                }
            }
            else if (moveType == FrameworkElementMoveTypes.Overlay)
            {
                // Overlay: prev stays still under next, and the hiding and reset of prev is
                // attached to next's animation instead.
                if (moveDirection == FrameworkElementMoveDirections.Top)
                {
                    AnimationHelper.MoveY(next, prev.ActualHeight, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                }
                else if (moveDirection == FrameworkElementMoveDirections.Bottom)
                {
                    AnimationHelper.MoveY(next, -prev.ActualHeight, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                }
                else if (moveDirection == FrameworkElementMoveDirections.Left)
                {
                    AnimationHelper.MoveX(next, prev.ActualWidth, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                }
                else if (moveDirection == FrameworkElementMoveDirections.Right)
                {
                    AnimationHelper.MoveX(next, -prev.ActualWidth, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                }
            }
            else
            {
                // Any other move type gives the instant swap. next was already shown above, and
                // SwitchToNext shows it again and hides prev.
                prev.SwitchToNext(next);
            }
        }

        /// <summary>
        /// Same steps as AnimateToNextWithMoveAnimation, but the returned task completes with true
        /// when next's animation ends. In MoveOut, completing the task and hiding prev hang on two
        /// separate callbacks, so their order depends on when each animation ends. An exception
        /// thrown while setting up is put into the task instead of being thrown.
        /// </summary>
        public static Task<bool> AnimateToNextWithMoveAnimationAsync(this FrameworkElement prev, FrameworkElement next, FrameworkElementMoveTypes moveType, FrameworkElementMoveDirections moveDirection, EaseFunction easingFunction, IList elements = null, double durationInMilliseconds = 1000.0)
        {
            // Created before the try so that the animation callbacks, the instant branch and the
            // catch can all complete the same task.
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                // Same transparent-panel rule as the overload that returns no task.
                if (moveType == FrameworkElementMoveTypes.Overlay)
                {
                    var targetPanel = next as Panel;
                    if (targetPanel != null)
                    {
                        var brush = targetPanel.Background as SolidColorBrush;
                        if (brush != null && brush.Color == Colors.Transparent)
                        {
                            moveType = FrameworkElementMoveTypes.MoveOut;
                        }
                    }
                }

                if ((elements != null ? elements.Count : 0) > 0)
                {
                    ResetElementZIndex(elements, prev, next);
                }

                ResetElementProperties(next, Visibility.Visible);
                if (moveType == FrameworkElementMoveTypes.MoveOut)
                {
                    if (moveDirection == FrameworkElementMoveDirections.Top)
                    {
                        AnimationHelper.MoveY(prev, 0.0, -prev.ActualHeight, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                        // The task follows next's animation, not prev's.
                        AnimationHelper.MoveY(next, prev.ActualHeight, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) => tcs.TrySetResult(true));
                    }
                    else if (moveDirection == FrameworkElementMoveDirections.Bottom)
                    {
                        AnimationHelper.MoveY(prev, 0.0, prev.ActualHeight, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                        AnimationHelper.MoveY(next, -prev.ActualHeight, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) => tcs.TrySetResult(true));
                    }
                    else if (moveDirection == FrameworkElementMoveDirections.Left)
                    {
                        AnimationHelper.MoveX(prev, 0.0, -prev.ActualWidth, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                        AnimationHelper.MoveX(next, prev.ActualWidth, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) => tcs.TrySetResult(true));
                    }
                    else if (moveDirection == FrameworkElementMoveDirections.Right)
                    {
                        AnimationHelper.MoveX(prev, 0.0, prev.ActualWidth, durationInMilliseconds, 0.0, easingFunction, (s, e) => ResetElementProperties(prev, Visibility.Hidden));
                        AnimationHelper.MoveX(next, -prev.ActualWidth, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) => tcs.TrySetResult(true));
                    }
                }
                else if (moveType == FrameworkElementMoveTypes.Overlay)
                {
                    if (moveDirection == FrameworkElementMoveDirections.Top)
                    {
                        // In Overlay both steps share one callback, so prev is hidden before the
                        // task completes and code awaiting the task already sees prev hidden.
                        AnimationHelper.MoveY(next, prev.ActualHeight, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) =>
                        {
                            ResetElementProperties(prev, Visibility.Hidden);
                            tcs.SetResult(true);
                        });
                    }
                    else if (moveDirection == FrameworkElementMoveDirections.Bottom)
                    {
                        AnimationHelper.MoveY(next, -prev.ActualHeight, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) =>
                        {
                            ResetElementProperties(prev, Visibility.Hidden);
                            tcs.SetResult(true);
                        });
                    }
                    else if (moveDirection == FrameworkElementMoveDirections.Left)
                    {
                        AnimationHelper.MoveX(next, prev.ActualWidth, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) =>
                        {
                            ResetElementProperties(prev, Visibility.Hidden);
                            tcs.SetResult(true);
                        });
                    }
                    else if (moveDirection == FrameworkElementMoveDirections.Right)
                    {
                        AnimationHelper.MoveX(next, -prev.ActualWidth, 0.0, durationInMilliseconds, 0.0, easingFunction, (s, e) =>
                        {
                            ResetElementProperties(prev, Visibility.Hidden);
                            tcs.SetResult(true);
                        });
                    }
                }
                else
                {
                    // Other move types swap instantly and complete the task at once.
                    prev.SwitchToNext(next);
                    tcs.SetResult(true);
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while starting the animations land here. The callbacks
                // run later, outside this try.
                tcs.TrySetException(ex);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Cross-fade without a task: prev fades out while next, made Visible first, fades in, both
        /// over the same length. FillBehavior.Stop stops the animated opacity from being held once
        /// a fade ends. The callbacks then reset each element, hiding prev and leaving next Visible
        /// at full opacity.
        /// </summary>
        public static void AnimateToNextWithFadeAnimation(this FrameworkElement prev, FrameworkElement next, double durationInMilliseconds = 1000.0)
        {
            if (prev != null)
                AnimationHelper.FadeOut(prev, durationInMilliseconds, 0.0, FillBehavior.Stop, (s, e) => ResetElementProperties(prev, Visibility.Hidden));

            if (next != null)
            {
                // Visibility is set before the fade so that next can be seen while it fades in.
                next.Visibility = Visibility.Visible;
                AnimationHelper.FadeIn(next, durationInMilliseconds, 0.0, FillBehavior.Stop, (s, e) => ResetElementProperties(next, Visibility.Visible));
            }
        }

        /// <summary>
        /// Task form of the cross-fade. The task completes with true when next's fade ends, or when
        /// prev's fade ends if there is no next. With both elements null it completes with false at
        /// once. Setup exceptions go into the task instead of being thrown.
        /// </summary>
        public static Task<bool> AnimateToNextWithFadeAnimationAsync(this FrameworkElement prev, FrameworkElement next, double durationInMilliseconds = 1000.0)
        {
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                // The flags record which side had no element. Only nextFailed is read later, from
                // prev's callback.
                var prevFailed = false;
                var nextFailed = false;

                if (prev != null)
                    AnimationHelper.FadeOut(prev, durationInMilliseconds, 0.0, FillBehavior.Stop, (s, e) =>
                    {
                        ResetElementProperties(prev, Visibility.Hidden);

                        // Read when prev's fade ends, after the assignment below has run, so a
                        // missing next lets prev's callback finish the task.
                        if (nextFailed)
                            tcs.TrySetResult(true);
                    });
                else
                    prevFailed = true;

                if (next != null)
                {
                    next.Visibility = Visibility.Visible;
                    AnimationHelper.FadeIn(next, durationInMilliseconds, 0.0, FillBehavior.Stop, (s, e) =>
                    {
                        ResetElementProperties(next, Visibility.Visible);
                        // TrySetResult, so a second attempt to complete the task is ignored rather
                        // than throwing.
                        tcs.TrySetResult(true);
                    });
                }
                else
                    nextFailed = true;

                // With no element on either side nothing will call back, so the task ends here
                // with false.
                if (prevFailed && nextFailed)
                    tcs.TrySetResult(false);

            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Puts an element into a known state: the given visibility, opacity 1 and no
        /// RenderTransform, clearing what a fade or move may have left on it. Null is ignored,
        /// which lets callers pass a missing prev or next.
        /// </summary>
        private static void ResetElementProperties(FrameworkElement element, Visibility visibility = Visibility.Hidden)
        {
            if (element != null)
            {
                element.Visibility = visibility;
                element.Opacity = 1.0;
                element.RenderTransform = null;
            }
        }

        /// <summary>
        /// Sets the drawing order of the listed UIElements inside a Panel. next gets ZIndex 2 so it
        /// is drawn above prev at 1, and every other element goes to 0 beneath both. Items that are
        /// not UIElements are skipped.
        /// </summary>
        private static void ResetElementZIndex(IList elements, FrameworkElement prev, FrameworkElement next)
        {
            foreach (var item in elements.OfType<UIElement>())
            {
                if (item == next)
                {
                    Panel.SetZIndex(item, 2);
                }
                else if (item == prev)
                {
                    Panel.SetZIndex(item, 1);
                }
                else
                {
                    Panel.SetZIndex(item, 0);
                }
            }
        }

        /// <summary>
        /// Weighted pick: draws r from 0 up to |max| - 1 and returns the value at the first index
        /// whose limit is at least r. limits must be ascending, and values must have at least as
        /// many entries. Example: with limits 2500, 5000, 7500, 10000, a draw of 4000 fails the
        /// first test, passes the second and returns values[1]. If r is above every limit, the
        /// first value is returned.
        /// </summary>
        private static T GetRandomValueOf<T>(int max, int[] limits, params T[] values)
        {
            var r = new Random().Next(0, Math.Abs(max));
            for (int c = 0; c < limits.Length; c++)
            {
                if (r <= limits[c])
                    return values[c];
            }
            return values[0];
        }


        #endregion

        /// <summary>
        /// Builds " TypeName [text]", with a leading space, optionally prefixed by eventInfoName. A
        /// "Obdenix" prefix is stripped from the type name. Returns null for a null element or on
        /// any exception.
        /// </summary>
        public static string GetObdenixDisplayName(this FrameworkElement value, string? eventInfoName = null)
        {
            // A null element returns null before any reflection is done.
            if (value == null)
                return null;

            try
            {
                var type = value.GetType();
                // Example: type ObdenixButton with Text "Start" gives " Button [Start]"; with
                // eventInfoName "Click" it gives "Click Button [Start]".
                var typeName = type.Name.StartsWith("Obdenix")
                    ? type.Name.Substring("Obdenix".Length)
                    : type.Name;

                // Any public instance property named Text is read by reflection, so controls of
                // any type that expose Text also supply a label. A missing property or a null
                // value gives null.
                var text = type.GetProperty("Text", BindingFlags.Public | BindingFlags.Instance)?.GetValue(value)?.ToString();

                // Ohne Text wird mithilfe der ResourceID versucht, den Namen der Resource
                // über den RuntimePage.Current.ViewerEngine.ResourceManager herauszufinden.
                // Gibt es keinen ResourceManager, dann bleibt der Name leer.

                if (string.IsNullOrEmpty(text))
                {
                    // Reached only when there is no text. The same reflection reads a ResourceID
                    // property and turns it into a string for the lookup.
                    var resourceIdProp = type.GetProperty("ResourceID", BindingFlags.Public | BindingFlags.Instance);
                    var resourceId = resourceIdProp?.GetValue(value)?.ToString();

                    if (!string.IsNullOrEmpty(resourceId))
                    {
                        // Each link in the chain may be null, and any null link leaves items null
                        // so the resource stays unresolved.
                        var items = RuntimePage.Current?.ViewerEngine?.ResourceManager?.Resources;

                        // The match is by ID equal to the string; with duplicate IDs the first one
                        // wins.
                        var resource = items?
                            .FirstOrDefault(p => p.ID == resourceId);

                        // Name is read by reflection on the resource's runtime type rather than
                        // through a declared member.
                        var propNameProp = resource?.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                        text = propNameProp?.GetValue(resource)?.ToString();
                    }
                }

                // NameAppendix: "ElementTypeName" + " ["  + "displayName" + "]" 
                var elementTypeName = !string.IsNullOrEmpty(text) ? $"{typeName} [{text}]" : $"{typeName}";
                // The leading space is kept even when no event name is put in front of it.
                var nameAppendix = $" {elementTypeName}";

                // eventInfoName is put in front only when IsNotNullOrWhiteSpace accepts it, and
                // the leading space of nameAppendix separates the two.
                return eventInfoName.IsNotNullOrWhiteSpace() ? $"{eventInfoName}{nameAppendix}" : $"{nameAppendix}";
            }
            catch
            {
                // Any exception, such as a TargetInvocationException from a property getter called
                // through reflection, makes the method return null instead of throwing.
                return null;
            }
        }
    }
}
