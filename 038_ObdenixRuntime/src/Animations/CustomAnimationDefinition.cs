using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace Obdenix.Runtime
{
	/// <summary>
	/// Shows the animation type in the debugger instead of the full object.
	/// </summary>
	[DebuggerDisplay("{Type}")]
	internal class CustomAnimationDefinition
	{
		/// <summary>
		/// Shared sentinel for "no animation". It is one instance for all callers, so changing its
		/// properties changes it everywhere.
		/// </summary>
		public static readonly CustomAnimationDefinition None = new CustomAnimationDefinition(); 

		public CustomAnimationTypes Type { get; set; }

		public CustomAnimationSet AnimationSet { get; set; }

		public CustomAnimationExecutionOptions ExecutionOptions { get; set; } = CustomAnimationExecutionOptions.Default;

		/// <summary>
		/// Only a Custom definition needs at least one step. Every preset type passes, even with an
		/// empty or null set.
		/// </summary>
		public bool Validate()
		{
			if (Type == CustomAnimationTypes.Custom)
			{
				return (AnimationSet?.Count ?? 0) > 0;
			}

			return true;
		}

		/// <summary>
		/// When no set is passed, the preset steps are built for a 50 by 50 element, so rotate and
		/// scale pivot at (25, 25).
		/// </summary>
		public static CustomAnimationDefinition CreateTemplateDefinition(CustomAnimationTypes templateType, CustomAnimationSet animationSet = null)
		{
			return new CustomAnimationDefinition
			{
				Type = templateType,
				AnimationSet = animationSet ?? GetAnimationSetForTemplatedDefinition(templateType)
			};
		}

		/// <summary>
		/// Lists the choices offered to the user: the None sentinel first, then one preset per enum
		/// value. None and Custom are left out of the presets, so the list never holds a Custom
		/// entry.
		/// </summary>
		public static List<CustomAnimationDefinition> GetAnimationDefinitionsList()
		{
			var animations = new List<CustomAnimationDefinition>();

			var visibleValues = Enum.GetValues(typeof(CustomAnimationTypes)).Cast<CustomAnimationTypes>()
				.Where(x => x != CustomAnimationTypes.None && x != CustomAnimationTypes.Custom);

			animations.Add(None);

			animations.AddRange(visibleValues.Select(animationType => CreateTemplateDefinition(animationType, null)));

			return animations;
		}

		/// <summary>
		/// Builds the preset steps for an element of the given size. Rotate and scale pivot on the
		/// rounded midpoint, for example width 75 gives Math.Round(37.5) = 38 (banker's rounding).
		/// A WaitAnimation splits the steps into groups that run one after another.
		/// </summary>
		public static CustomAnimationSet GetAnimationSetForTemplatedDefinition(CustomAnimationTypes templateType, double width = 50, double height = 50)
		{
			var animationSet = new CustomAnimationSet();

			var middleX = (float)Math.Round(width / 2);
			var middleY = (float)Math.Round(height / 2);

			switch (templateType)
			{
				case CustomAnimationTypes.None:
					break;
				case CustomAnimationTypes.Default:
					animationSet.Add(new OffsetAnimation { OffsetX = 0, OffsetY = 70, Duration = 0, Delay = 0, EasingType = CustomAnimationEasingTypes.Linear });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { OffsetX = 0, OffsetY = 0, Duration = 90, Delay = 0, EasingType = CustomAnimationEasingTypes.Linear });
					break;
				case CustomAnimationTypes.Rotate:
					animationSet.Add(new RotateAnimation { Value = -30, CenterX = middleX, CenterY = middleY });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new RotateAnimation { CenterX = middleX, CenterY = middleY });
					break;
				case CustomAnimationTypes.Blink:
					animationSet.Add(new FadeOutAnimation { Duration = 150 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new FadeInAnimation { Duration = 150 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new FadeOutAnimation { Duration = 150 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new FadeInAnimation { Duration = 150 });
					break;
				case CustomAnimationTypes.Zoom:
					animationSet.Add(new ScaleAnimation { ScaleX = 1.2f, ScaleY = 1.2f, CenterX = middleX, CenterY = middleY });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new ScaleAnimation { ScaleX = 0.8f, ScaleY = 0.8f, CenterX = middleX, CenterY = middleY });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new ScaleAnimation { ScaleX = 1, ScaleY = 1, CenterX = middleX, CenterY = middleY });
					break;
				case CustomAnimationTypes.FadeOut:
					animationSet.Add(new FadeOutAnimation());
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new FadeInAnimation());
					break;
				case CustomAnimationTypes.VerticalShake:
					animationSet.Add(new OffsetAnimation { OffsetY = 10, Duration = 100 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { OffsetY = -10, Duration = 100 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { OffsetY = 10, Duration = 100 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { OffsetY = -10, Duration = 100 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { Duration = 100 });
					break;
				case CustomAnimationTypes.HorizontalShake:
					animationSet.Add(new OffsetAnimation { OffsetX = 10, Duration = 100 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { OffsetX = -10, Duration = 100 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { OffsetX = 10, Duration = 100 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { OffsetX = -10, Duration = 100 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { Duration = 100 });
					break;
				case CustomAnimationTypes.ZigZagBounce:
					animationSet.Add(new OffsetAnimation { OffsetX = 260, OffsetY = 100 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { OffsetX = 70 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { OffsetX = 170 });
					animationSet.Add(new WaitAnimation());
					animationSet.Add(new OffsetAnimation { EasingType = CustomAnimationEasingTypes.Elastic });
					break;
				case CustomAnimationTypes.Custom:
					// Custom has no preset steps, so an empty set comes back for the caller to
					// fill.
					return animationSet;
				default:
					// An enum value with no case here throws, so every new animation type needs a
					// case.
					throw new ArgumentOutOfRangeException(nameof(templateType), templateType, null);
			}

			return animationSet;
		}
	}


	/**
	 * For internal use only!
	 */
	internal class CustomAnimationSet : Collection<CustomAnimation>
	{
		/// <summary>
		/// Guards ActiveAnimations. An element stays in the list until Stop removes it, and that
		/// ends an endless (-1) repeat loop.
		/// </summary>
		private static readonly object _activeLock = new object();
		public static readonly List<FrameworkElement> ActiveAnimations = new List<FrameworkElement>();

		internal static bool IsActive(FrameworkElement fe)
		{
			lock (_activeLock)
			{
				return ActiveAnimations.Contains(fe);
			}
		}

		internal static void MarkActive(FrameworkElement fe)
		{
			lock (_activeLock)
			{
				if (!ActiveAnimations.Contains(fe))
				{
					ActiveAnimations.Add(fe);
				}
			}
		}

		public static void Stop(FrameworkElement fe)
		{
			lock (_activeLock)
			{
				ActiveAnimations.Remove(fe);
			}
		}

		/// <summary>
		/// repeat is the number of passes. 0 is treated as 1, and -1 loops until Stop is called for
		/// the element. Nothing runs for a null element or an empty set.
		/// </summary>
		public async Task RunAnimationsAsync(FrameworkElement value, int repeat = 1)
		{
			if (value != null && Count > 0)
			{
				if (!ActiveAnimations.Contains(value) && repeat == -1)
				{
					ActiveAnimations.Add(value);
				}

				//
				// READ-AFTER-WRITE!! Don't create your animations in any static construct such as
				// ResourceDictionary! No other process is allowed to access your animation/timeline/storyboard
				// (in fact even reading it will ruin its execution)!!
				//
				var scaleTransform = new ScaleTransform();
				// The three transforms are new for each run, so a run never shares a timeline
				// target with another run.
				var rotateTransform = new RotateTransform();
				var offsetTransform = new TranslateTransform();

				var transformGroup = new TransformGroup();
				transformGroup.Children.Add(scaleTransform);
				transformGroup.Children.Add(rotateTransform);
				transformGroup.Children.Add(offsetTransform);

				var animationTimelineSet = new List<AnimationTimeline>();

				// This replaces any RenderTransform the element already had.
				value.RenderTransform = transformGroup;

				if (repeat == 0)
				{
					repeat = 1;
				}

				//
				// Make sure to break away when the value is no longer active or we have less repeats
				//
				if (!IsActive(value) && repeat == -1)
				{
					MarkActive(value);
				}

				// An infinite run checks IsActive only between passes, so Stop takes effect after
				// the current pass finishes.
				while ((repeat == -1 && IsActive(value)) || repeat > 0)
				{
					foreach (var animation in this)
					{
						//
						// If we have an instance of the Pause class we have to run what we have until now and
						// start again afterwards.
						//
						if (animation is WaitAnimation)
						{
							// Everything queued before the wait runs as one storyboard and is
							// awaited, so steps between waits run in parallel and the groups run
							// in order.
							await RunAnimationsAsync(animationTimelineSet);
							animationTimelineSet.Clear();
							continue;
						}

						// Fade steps keep -1 because they animate the element itself rather than
						// one of the transforms.
						var storyBoardTransformType = -1; // -1: Unknown; 0=Scale; 1=Rotate; 2=Offset

						if (animation is ScaleAnimation)
						{
							storyBoardTransformType = 0;
							animation.SetTransform(scaleTransform);
						}
						else if (animation is RotateAnimation)
						{
							storyBoardTransformType = 1;
							animation.SetTransform(rotateTransform);
						}
						else if (animation is OffsetAnimation)
						{
							storyBoardTransformType = 2;
							animation.SetTransform(offsetTransform);
						}
						else if (animation is FadeAnimation)
						{
							animation.SetPropValue(value);
						}

						animation.AddAnimation(value, storyBoardTransformType, animationTimelineSet);
					}

					//
					// Always run the remaining animations
					//
					await RunAnimationsAsync(animationTimelineSet);

					// Counting down only when repeat is positive keeps -1 from ever reaching the
					// loop exit through the counter.
					if (repeat > 0)
					{
						repeat--;
					}
				}
			}
		}

		/// <summary>
		/// Puts all the timelines in one storyboard so they start together. A null or empty list
		/// returns at once.
		/// </summary>
		public async Task RunAnimationsAsync(IList<AnimationTimeline> animationSet)
		{
			if (animationSet?.Count > 0)
			{
				var storyBoard = new Storyboard();

				foreach (var animation in animationSet)
				{
					storyBoard.Children.Add(animation);
				}

				await storyBoard.BeginAsync();
			}
		}

		public static CustomAnimationSet CreateDefaultSet()
		{
			return new CustomAnimationSet
			{
				new OffsetAnimation { OffsetX = 0, OffsetY = 70, Duration = 0, Delay = 0, EasingType = CustomAnimationEasingTypes.Linear },
				new WaitAnimation(),
				new OffsetAnimation { OffsetX = 0, OffsetY = 0, Duration = 90, Delay = 0, EasingType = CustomAnimationEasingTypes.Linear }
			};
		}

		/// <summary>
		/// Mirrors the ZigZagBounce preset. The offsets are scaled by multiplier and flipped to the
		/// left when right is false, for example with the default 0.4 the first step moves 104
		/// units.
		/// </summary>
		public static CustomAnimationSet CreateZigZagBounceSetWithParams(float multiplier = .4f, double duration = 300, bool right = true)
		{
			var result = new CustomAnimationSet();

			var d = right ? 1 : -1;

			result.Add(new OffsetAnimation { OffsetX = d * multiplier * 260 });
			result.Add(new WaitAnimation());
			result.Add(new OffsetAnimation { OffsetX = d * multiplier * 70 });
			result.Add(new WaitAnimation());
			result.Add(new OffsetAnimation { OffsetX = d * multiplier * 170 });
			result.Add(new WaitAnimation());
			// This step has no offset, so the sequence ends back at the origin with an elastic
			// ease.
			result.Add(new OffsetAnimation { EasingType = CustomAnimationEasingTypes.Elastic });

			if (duration != 500)
			{
				foreach (var animation in result)
				{
					animation.Duration = duration;
				}
			}

			return result;
		}

		/// <summary>
		/// Each step is cloned, so changing the copy does not change this set.
		/// </summary>
		public CustomAnimationSet Clone()
		{
			var result = new CustomAnimationSet();

			foreach (var animation in this)
			{
				result.Add(animation.Clone());
			}

			return result;
		}

		public IEnumerable<T> GetOfType<T>()
			where T : CustomAnimation
		{
			foreach (var animation in this)
			{
				if (animation is T tAnimation)
				{
					yield return tAnimation;
				}
			}
		}

		public T GetLastOfType<T>()
			where T : CustomAnimation
		{
			return GetOfType<T>().LastOrDefault();
		}

		/// <summary>
		/// count is the number of steps of type T. lastAnimation is the last of them, or default
		/// with count 0 when there are none.
		/// </summary>
		public bool TryGetLastOfType<T>(out T lastAnimation, out int count)
			where T : CustomAnimation
		{
			var animations = GetOfType<T>().ToArray();

			if (animations != null && animations.Length > 0)
			{
				lastAnimation = animations[(count = animations.Length) - 1];
				return true;
			}

			lastAnimation = default;
			count = 0;
			return false;
		}

		/// <summary>
		/// Appends the reset steps after a wait, so they run only once the earlier steps have
		/// finished. No second wait is added when the set already ends with one.
		/// </summary>
		public void AddResetToOriginAnimations(CustomAnimationSet animationSet)
		{
			if (animationSet?.Count > 0)
			{
				if (Count > 0 && !(this[Count - 1] is WaitAnimation))
				{
					Add(new WaitAnimation());
				}

				foreach (var animation in animationSet)
				{
					Add(animation);
				}
			}
		}

		public bool ContainsResetToOriginAnimations()
		{
			return ContainsResetToOriginAnimations(out _);
		}

		public bool ContainsResetToOriginAnimations(out CustomAnimationSet resetToOriginAnimations)
		{
			resetToOriginAnimations = CreateResetToOriginAnimations();
			return resetToOriginAnimations == null || resetToOriginAnimations.Count == 0;
		}

		/// <summary>
		/// Returns null when the set is empty or when the final offset, alpha, rotation and scale
		/// are already at their neutral values. Otherwise it returns instant (Duration 0) steps
		/// that bring back only the changed properties.
		/// </summary>
		public CustomAnimationSet CreateResetToOriginAnimations()
		{
			CustomAnimationSet result = null;

			if (Count > 0)
			{
				var lastOffsetX = 0.0f;
				var lastOffsetY = 0.0f;

				var lastAlpha = 1.0f;

				var lastRotation = 0.0f;

				var lastScaleX = 1.0f;
				var lastScaleY = 1.0f;

				// Only the last step of each kind counts, because each step sets its property
				// outright rather than adding to the previous one.
				foreach (var animation in this)
				{
					if (animation is WaitAnimation)
					{
						continue;
					}

					if (animation is OffsetAnimation offsetAnimation)
					{
						lastOffsetX = offsetAnimation.OffsetX;
						lastOffsetY = offsetAnimation.OffsetY;

						continue;
					}

					if (animation is FadeAnimation fadeAnimation)
					{
						lastAlpha = fadeAnimation.Value;
						continue;
					}

					if (animation is RotateAnimation rotateAnimation)
					{
						lastRotation = rotateAnimation.Value;
						continue;
					}

					if (animation is ScaleAnimation scaleAnimation)
					{
						lastScaleX = scaleAnimation.ScaleX;
						lastScaleY = scaleAnimation.ScaleY;
						continue;
					}
				}

				if (lastOffsetX != 0.0f ||
					lastOffsetY != 0.0f ||
					lastAlpha != 1.0f ||
					lastRotation != 0.0f ||
					lastScaleX != 1.0f ||
					lastScaleY != 1.0f)
				{
					result = new CustomAnimationSet();

					if (lastOffsetX != 0.0f ||
						lastOffsetY != 0.0f)
					{
						result.Add(new OffsetAnimation
						{
							Duration = 0,
							OffsetX = 0.0f,
							OffsetY = 0.0f,
						});
					}

					if (lastAlpha != 1.0f)
					{
						result.Add(new FadeInAnimation
						{
							Duration = 0
						});
					}

					if (lastRotation != 0.0f)
					{
						// The reset pivots on the same centre as the last rotation, so the element
						// does not jump when it returns to 0.
						var rotateAnimation = GetLastOfType<RotateAnimation>();

						result.Add(new RotateAnimation
						{
							Duration = 0,
							Value = 0.0f,
							CenterX = rotateAnimation?.CenterX ?? 0,
							CenterY = rotateAnimation?.CenterY ?? 0
						});
					}

					if (lastScaleX != 1.0f ||
						lastScaleY != 1.0f)
					{
						var scaleAnimation = GetLastOfType<ScaleAnimation>();

						result.Add(new ScaleAnimation
						{
							Duration = 0,
							ScaleX = 1.0f,
							ScaleY = 1.0f,
							CenterX = scaleAnimation?.CenterX ?? 0,
							CenterY = scaleAnimation?.CenterY ?? 0
						});
					}
				}
			}

			return result;
		}
	}
}
