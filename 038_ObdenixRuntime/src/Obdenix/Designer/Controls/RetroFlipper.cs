/*
 * Templated ContentControl that shows a text change as a flip animation using four content slots.
 * When Text changes, Content and Content4 receive the old value and Content2 and Content3 the new
 * one. The control then jumps to the NoFlip state and animates into the Flip state. On template
 * apply, the storyboard of the Flip state in PART_Container's FlipDown group is looked up and
 * hooked. Its completion clears the old-value slots and raises Flipped; AnimationSpeed feeds the
 * storyboard's SpeedRatio.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Obdenix.Designer.Controls
{
	internal class RetroFlipper : ContentControl
	{
		/// <summary>
		/// Value recorded as shown once a flip completes.
		/// </summary>
		private string _currentlyShowingValue;
		/// <summary>
		/// Text captured when the current flip started.
		/// </summary>
		private string _animatingToValue;
		/// <summary>
		/// Template panel whose visual state groups hold the flip storyboard. It must be present in
		/// the template.
		/// </summary>
		private Panel _partContainer;
		/// <summary>
		/// Storyboard of the Flip state. It is null until the template has been applied.
		/// </summary>
		private Storyboard _flipStoryboard;
		public static readonly DependencyProperty Content2Property;
		public static readonly DependencyProperty Content3Property;
		public static readonly DependencyProperty Content4Property;
		public static readonly DependencyProperty AnimationSpeedProperty;
		public static readonly DependencyProperty TextProperty;
		public static readonly DependencyProperty EdgeCornerRadiusProperty;

		/// <summary>
		/// Raised after the flip storyboard completes.
		/// </summary>
		public event EventHandler Flipped;

		public object Content2
		{
			get { return GetValue(Content2Property); }
			set { SetValue(Content2Property, value); }
		}

		public object Content3
		{
			get { return GetValue(Content3Property); }
			set { SetValue(Content3Property, value); }
		}

		public object Content4
		{
			get { return GetValue(Content4Property); }
			set { SetValue(Content4Property, value); }
		}

		public double AnimationSpeed
		{
			get { return (double)GetValue(AnimationSpeedProperty); }
			set { SetValue(AnimationSpeedProperty, value); }
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Example: when Text changes from "3" to "4", Content and Content4 show "3" and Content2
		/// and Content3 show "4". The control then resets without transitions and flips with
		/// animation.
		/// </summary>
		private static void TextPropertyChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			RetroFlipper retroFlipper = d as RetroFlipper;
			if (retroFlipper != null)
			{
				retroFlipper.SetFlipText((string)e.OldValue, (string)e.NewValue);
				retroFlipper.UnFlip();
				retroFlipper.Flip();
			}
		}

		public CornerRadius EdgeCornerRadius
		{
			get { return (CornerRadius)GetValue(EdgeCornerRadiusProperty); }
			set { SetValue(EdgeCornerRadiusProperty, value); }
		}

		/// <summary>
		/// Applied at once if the storyboard is known. Otherwise SetupCompleted copies the value
		/// when the template is applied.
		/// </summary>
		private static void AnimationSpeedPropertyChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			RetroFlipper retroFlipper = d as RetroFlipper;
			if (retroFlipper != null)
			{
				if (retroFlipper._flipStoryboard != null)
				{
					retroFlipper._flipStoryboard.SpeedRatio = (double)e.NewValue;
				}
			}
		}

		/// <summary>
		/// Text defaults to an empty string and AnimationSpeed to 1. The DefaultStyleKey override
		/// lets the theme style keyed by this type supply the template.
		/// </summary>
		static RetroFlipper()
		{
			Content2Property =
				DependencyProperty.Register("Content2",
					typeof(object), typeof(RetroFlipper),
						new PropertyMetadata(null));
			Content3Property =
				DependencyProperty.Register("Content3",
					typeof(object), typeof(RetroFlipper),
						new PropertyMetadata(null));
			Content4Property =
				DependencyProperty.Register("Content4",
					typeof(object), typeof(RetroFlipper),
						new PropertyMetadata(null));
			AnimationSpeedProperty =
				DependencyProperty.Register("AnimationSpeed",
					typeof(double), typeof(RetroFlipper),
						new PropertyMetadata(1d,
							AnimationSpeedPropertyChanged));
			TextProperty =
				DependencyProperty.Register("Text",
					typeof(string), typeof(RetroFlipper),
						new PropertyMetadata(string.Empty,
							TextPropertyChanged));
			EdgeCornerRadiusProperty =
				DependencyProperty.Register("EdgeCornerRadius",
					typeof(CornerRadius), typeof(RetroFlipper),
						new PropertyMetadata(default(CornerRadius)));
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(RetroFlipper),
					new FrameworkPropertyMetadata(
						typeof(RetroFlipper)));
		}

		/// <summary>
		/// After the template is applied, the storyboard is hooked and the current Text is shown
		/// with a flip.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_partContainer = GetTemplateChild("PART_Container") as Panel;
			SetupCompleted();
			UnFlip();
			Flip();
		}

		/// <summary>
		/// Throws if the template lacks a PART_Container panel. Each state named "Flip" in a
		/// "FlipDown" group is hooked in turn, so the last match becomes _flipStoryboard.
		/// </summary>
		private void SetupCompleted()
		{
			if (_partContainer == null)
			{
				throw new InvalidOperationException(
					"Can't find PART_Container in template");
			}
			foreach (VisualStateGroup visualStateGroup in
				VisualStateManager.GetVisualStateGroups(
					_partContainer))
			{
				if (visualStateGroup.Name.Equals(
					"FlipDown", StringComparison.Ordinal))
				{
					if (visualStateGroup.States != null)
					{
						foreach (VisualState visualState in visualStateGroup.States)
						{
							if (visualState.Name.Equals("Flip",
								StringComparison.Ordinal))
							{
								Storyboard storyboard = visualState.Storyboard;
								if (_flipStoryboard != null)
								{
									storyboard.Completed -=
										FlipStoryboardCompleted;
								}
								storyboard.Completed +=
									FlipStoryboardCompleted;
								_flipStoryboard = storyboard;
								_flipStoryboard.SpeedRatio = AnimationSpeed;
							}
						}
					}
				}
			}
		}

		private void FlipStoryboardCompleted(object sender, object e)
		{
			OnFlipped();
		}

		/// <summary>
		/// When a Flipped handler is attached, the target value becomes the shown value and the
		/// old-value slots are cleared before the event fires.
		/// </summary>
		protected virtual void OnFlipped()
		{
			if (Flipped != null)
			{
				_currentlyShowingValue = _animatingToValue;
				Content = null;
				Content4 = null;
				Flipped(this, EventArgs.Empty);
			}
		}

		protected void SetFlipText(string current, string next)
		{
			// Existing TextBlocks are reused so styles set by SetTextStyle are kept. Any other
			// content is replaced with a new unstyled TextBlock.
			TextBlock textBlock = Content as TextBlock;
			if (textBlock != null)
			{
				textBlock.Text = current;
			}
			else
			{
				Content = CreateTextPart(current);
			}
			TextBlock textBlock2 = Content2 as TextBlock;
			if (textBlock2 != null)
			{
				textBlock2.Text = next;
			}
			else
			{
				Content2 = CreateTextPart(next);
			}
			TextBlock textBlock3 = Content3 as TextBlock;
			if (textBlock3 != null)
			{
				textBlock3.Text = next;
			}
			else
			{
				Content3 = CreateTextPart(next);
			}
			TextBlock textBlock4 = Content4 as TextBlock;
			if (textBlock4 != null)
			{
				textBlock4.Text = current;
			}
			else
			{
				Content4 = CreateTextPart(current);
			}
			// Lays the new texts out before the flip animation starts.
			UpdateLayout();
		}

		private object CreateTextPart(string value)
		{
			return new TextBlock()
			{
				Text = value
			};
		}

		/// <summary>
		/// Only slots that currently hold TextBlocks are styled. Null slots are skipped, and
		/// TextBlocks created later by CreateTextPart get no style.
		/// </summary>
		public void SetTextStyle(Style style)
		{
			TextBlock textBlock = Content as TextBlock;
			if (textBlock != null)
			{
				textBlock.Style = style;
			}
			TextBlock textBlock2 = Content2 as TextBlock;
			if (textBlock2 != null)
			{
				textBlock2.Style = style;
			}
			TextBlock textBlock3 = Content3 as TextBlock;
			if (textBlock3 != null)
			{
				textBlock3.Style = style;
			}
			TextBlock textBlock4 = Content4 as TextBlock;
			if (textBlock4 != null)
			{
				textBlock4.Style = style;
			}
		}

		protected void SetFlipText(int current, int next)
		{
			// The numbers are formatted with the current culture.
			SetFlipText(current.ToString(), next.ToString());
		}

		public void Flip()
		{
			// Records the target value, then moves to the Flip state with transitions, which plays
			// the storyboard.
			_animatingToValue = Text;
			VisualStateManager.GoToState(this, "Flip", true);
		}

		public void UnFlip()
		{
			// Passing false for transitions jumps straight to NoFlip, so the next Flip starts from
			// rest.
			VisualStateManager.GoToState(this, "NoFlip", false);
		}
	}
}
