/*
 * A split-flap style control that animates from its previous Text to its new one. Each Text change
 * writes the old value into Content and Content4 and the new value into Content2 and Content3. It
 * then snaps to the "NoFlip" state and moves to the "Flip" state, so the animation restarts each
 * time. OnApplyTemplate finds the "Flip" state's storyboard in the template's "FlipDown" group.
 * When that storyboard completes, Flipped is raised and the old-value slots are cleared.
 * AnimationSpeed is applied to that storyboard as its SpeedRatio. The template must contain a
 * Panel named PART_Container.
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
        /// Set only by OnFlipped and not read anywhere else in the class.
        /// </summary>
        private string _currentlyShowingValue;
        private string _animatingToValue;
        private Panel _partContainer;
        private Storyboard _flipStoryboard;

        /// <summary>
        /// Content2 through Content4 are extra content slots for the template; SetFlipText fills
        /// them with TextBlocks.
        /// </summary>
        public static readonly DependencyProperty Content2Property = DependencyProperty.Register("Content2",
            typeof(object), typeof(RetroFlipper), new PropertyMetadata(null));

        public static readonly DependencyProperty Content3Property = DependencyProperty.Register("Content3",
            typeof(object), typeof(RetroFlipper), new PropertyMetadata(null));

        public static readonly DependencyProperty Content4Property = DependencyProperty.Register("Content4",
            typeof(object), typeof(RetroFlipper), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to 1.0, normal speed. A change before the storyboard is found is picked up
        /// later by SetupCompleted.
        /// </summary>
        public static readonly DependencyProperty AnimationSpeedProperty =
            DependencyProperty.Register("AnimationSpeed", typeof(double), typeof(RetroFlipper),
                new PropertyMetadata(1.0, AnimationSpeedPropertyChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(RetroFlipper),
                new PropertyMetadata(string.Empty, TextPropertyChanged));

        /// <summary>
        /// A null default is not a CornerRadius; the default is the value type's own default.
        /// </summary>
        public static readonly DependencyProperty EdgeCornerRadiusProperty =
            DependencyProperty.Register("EdgeCornerRadius", typeof(CornerRadius), typeof(RetroFlipper),
                new PropertyMetadata(default(CornerRadius)));

        public event EventHandler Flipped;

        public object Content2
        {
            get => GetValue(Content2Property);
            set => SetValue(Content2Property, value);
        }

        public object Content3
        {
            get => GetValue(Content3Property);
            set => SetValue(Content3Property, value);
        }

        public object Content4
        {
            get => GetValue(Content4Property);
            set => SetValue(Content4Property, value);
        }

        public double AnimationSpeed
        {
            get => (double)GetValue(AnimationSpeedProperty);
            set => SetValue(AnimationSpeedProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RetroFlipper retroFlipper)
            {
                retroFlipper.SetFlipText((string)e.OldValue, (string)e.NewValue);
                // UnFlip without transitions resets the state, so going to "Flip" runs the
                // storyboard again even if it was already in that state.
                retroFlipper.UnFlip();
                retroFlipper.Flip();
            }
        }

        public CornerRadius EdgeCornerRadius
        {
            get => (CornerRadius)GetValue(EdgeCornerRadiusProperty);
            set => SetValue(EdgeCornerRadiusProperty, value);
        }

        private static void AnimationSpeedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RetroFlipper retroFlipper)
            {
                if (retroFlipper._flipStoryboard != null)
                {
                    // Nothing is stored here before the template is applied; SetupCompleted reads
                    // the property then.
                    retroFlipper._flipStoryboard.SpeedRatio = (double)e.NewValue;
                }
            }
        }

        static RetroFlipper()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RetroFlipper),
                new FrameworkPropertyMetadata(typeof(RetroFlipper)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _partContainer = GetTemplateChild("PART_Container") as Panel;
            // Throws when the template has no PART_Container panel.
            SetupCompleted();
            UnFlip();
            Flip();
        }

        private void SetupCompleted()
        {
            if (_partContainer == null)
                throw new InvalidOperationException("Can't find PART_Container in template");

            foreach (VisualStateGroup visualStateGroup in VisualStateManager.GetVisualStateGroups(_partContainer))
            {
                if (!visualStateGroup.Name.Equals("FlipDown", StringComparison.Ordinal))
                    continue;
                if (visualStateGroup.States == null) continue;
                foreach (VisualState visualState in visualStateGroup.States)
                {
                    if (!visualState.Name.Equals("Flip", StringComparison.Ordinal)) continue;
                    // Detect updated template and unhook the event routing
                    var storyboard = visualState.Storyboard;
                    if (_flipStoryboard != null)
                    {
                        // This removes the handler from the storyboard being hooked, not from the
                        // previous one. If the same storyboard is found again, it keeps a single
                        // subscription.
                        storyboard.Completed -= FlipStoryboardCompleted;
                    }
                    storyboard.Completed += FlipStoryboardCompleted;
                    _flipStoryboard = storyboard;
                    // Only the last "Flip" state found in the "FlipDown" group is kept.
                    _flipStoryboard.SpeedRatio = AnimationSpeed;
                }
            }
        }

        private void FlipStoryboardCompleted(object sender, object e)
        {
            OnFlipped();
        }

        protected virtual void OnFlipped()
        {
            // With no subscriber nothing happens: the shown value is not updated and Content and
            // Content4 keep their text.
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
            // Existing TextBlocks are reused. Content of any other kind is replaced with a new
            // TextBlock.
            if (Content is TextBlock textBlock)
            {
                textBlock.Text = current;
            }
            else
            {
                Content = CreateTextPart(current);
            }

            if (Content2 is TextBlock textBlockContent2)
            {
                textBlockContent2.Text = next;
            }
            else
            {
                Content2 = CreateTextPart(next);
            }

            if (Content3 is TextBlock textBlockContent3)
            {
                textBlockContent3.Text = next;
            }
            else
            {
                Content3 = CreateTextPart(next);
            }

            if (Content4 is TextBlock textBlockContent4)
            {
                textBlockContent4.Text = current;
            }
            else
            {
                Content4 = CreateTextPart(current);
            }

            // Forces a layout pass so the new text is measured before the flip animation starts.
            UpdateLayout();
        }

        private object CreateTextPart(string value)
        {
            return new TextBlock
            {
                Text = value
            };
        }

        /// <summary>
        /// Only slots that already hold a TextBlock are styled. TextBlocks that SetFlipText creates
        /// later do not get this style.
        /// </summary>
        public void SetTextStyle(Style style)
        {
            if (Content is TextBlock textBlock) 
            {
                textBlock.Style = style;
            }

            if (Content2 is TextBlock textBlockContent2)
            {
                textBlockContent2.Style = style;
            }

            if (Content3 is TextBlock textBlockContent3)
            {
                textBlockContent3.Style = style;
            }

            if (Content4 is TextBlock textBlockContent4)
            {
                textBlockContent4.Style = style;
            }
        }

        protected void SetFlipText(int current, int next)
        {
            SetFlipText(current.ToString(), next.ToString());
        }

        public void Flip()
        {
            // Records the target before starting the animation; OnFlipped turns it into the shown
            // value.
            _animatingToValue = Text;
            VisualStateManager.GoToState(this, "Flip", true);
        }

        public void UnFlip()
        {
            VisualStateManager.GoToState(this, "NoFlip", false);
        }
    }
}
