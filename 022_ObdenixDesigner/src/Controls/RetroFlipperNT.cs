/*
 * Templated control that shows one piece of text and plays a flip animation when Flip is called.
 * It rotates the template's Planerator part about X in timed steps and swaps the text of its
 * CharacterBox part halfway through. Both parts are looked up in OnApplyTemplate, so Flip,
 * SetTextStyle and GetCharacterBox depend on the template having been applied.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public class RetroFlipperNT : ContentControl
    {
        private Planerator _planerator;
        private TextBlock _characterBox;

        public static readonly DependencyProperty AnimationSpeedProperty =
            DependencyProperty.Register(nameof(AnimationSpeed), typeof(double), typeof(RetroFlipperNT), new PropertyMetadata(1.0));
        public double AnimationSpeed
        {
            get { return (double)GetValue(AnimationSpeedProperty); }
            set { SetValue(AnimationSpeedProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(RetroFlipperNT), new PropertyMetadata(string.Empty));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static RetroFlipperNT()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RetroFlipperNT), new FrameworkPropertyMetadata(typeof(RetroFlipperNT)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _planerator = GetTemplateChild("Planerator") as Planerator;
            _characterBox = GetTemplateChild("CharacterBox") as TextBlock;
        }

        /// <summary>
        /// The CharacterBox field is still null before the template is applied, so this call needs
        /// the template in place first.
        /// </summary>
        public void SetTextStyle(Style style)
        {
            _characterBox.Style = style;
        }

        public Task Flip()
        {
            return Flip(Text);
        }

        private async Task Flip(string next)
        {
            // Without a Planerator part, the flip is skipped and the returned task completes at
            // once.
            if (_planerator == null)
            {
                return;
            }

            // Per-step delay in milliseconds: 10 × AnimationSpeed, kept within 5 to 80. The
            // default speed of 1 gives 10 ms, and larger values slow the flip.
            var speed = (int)(10 * AnimationSpeed);
            if (speed < 5)
            {
                speed = 5;
            }
            if (speed > 80)
            {
                speed = 80;
            }

            // Y and Z are reset here because the previous flip left them at 180, so every flip
            // starts from the same orientation.
            _planerator.RotationZ = 0;
            _planerator.RotationY = 0;

            // Ten steps of 10 degrees take the face from flat at 0 to edge-on at 90, which is
            // where the text is replaced.
            for (int i = 0; i <= 90; i += 10)
            {
                _planerator.RotationX = i;
                await Task.Delay(speed);
            }

            _characterBox.Text = next;
            _planerator.RotationZ = 180;
            _planerator.RotationY = 180;

            // The second half runs X from 100 to 180 in nine steps. The value 90 was already
            // shown, so no angle repeats across the two loops.
            for (int i = 100; i <= 180; i += 10)
            {
                _planerator.RotationX = i;
                await Task.Delay(speed);
            }
        }

        public TextBlock GetCharacterBox()
        {
            return _characterBox;
        }
    }
}
