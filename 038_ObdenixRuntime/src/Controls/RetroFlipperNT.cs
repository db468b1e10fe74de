/*
 * A content control that animates a text change by rotating a "Planerator" template part. Flip
 * turns it about X from 0 to 90 degrees in 10-degree steps. At 90 it swaps the "CharacterBox"
 * text, sets the Y and Z rotations to 180, and continues X from 100 to 180. Both parts are found
 * in OnApplyTemplate, so a Flip before that returns at once.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls;

public class RetroFlipperNT : ContentControl
{
    private Planerator? _planerator;
    private TextBlock? _characterBox;

    /// <summary>
    /// Scales the delay per rotation step, so larger values flip more slowly. The default of 1
    /// gives 10 ms per step.
    /// </summary>
    public static readonly DependencyProperty AnimationSpeedProperty =
        DependencyProperty.Register("AnimationSpeed", typeof(double), typeof(RetroFlipperNT),
            new PropertyMetadata((double)1));

    public double AnimationSpeed
    {
        get => (double)GetValue(AnimationSpeedProperty);
        set => SetValue(AnimationSpeedProperty, value);
    }

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(RetroFlipperNT),
            new PropertyMetadata(string.Empty));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }


    /// <summary>
    /// Makes the control look up the style keyed to RetroFlipperNT instead of the ContentControl
    /// style.
    /// </summary>
    static RetroFlipperNT()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RetroFlipperNT), new
            FrameworkPropertyMetadata(typeof(RetroFlipperNT)));
    }


    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _planerator = GetTemplateChild("Planerator") as Planerator;
        _characterBox = GetTemplateChild("CharacterBox") as TextBlock;
    }

    public void SetTextStyle(Style style)
    {
        _characterBox!.Style = style;
    }

    /// <summary>
    /// Captures Text at call time, so a Text change during the animation waits for the next Flip.
    /// </summary>
    public Task Flip()
    {
        return Flip(Text);
    }

    /// <summary>
    /// The delay is 10 × AnimationSpeed truncated to int and clamped to 5–80 ms. For example, 0.2
    /// gives 2, raised to 5, and 10 gives 100, lowered to 80. The two loops take 10 and 9 steps, so
    /// a flip waits 19 times.
    /// </summary>
    private async Task Flip(string next)
    {
        if (_planerator == null)
        {
            return;
        }

        var speed = (int)(10 * AnimationSpeed);
        if (speed < 5)
        {
            speed = 5;
        }

        if (speed > 80)
        {
            speed = 80;
        }

        // A previous flip leaves Y and Z at 180, so they are reset before the first half starts.
        _planerator.RotationZ = 0;
        _planerator.RotationY = 0;

        for (var i = 0; i <= 90; i += 10)
        {
            _planerator.RotationX = i;
            await Task.Delay(speed);
        }

        // The text changes at the 90-degree point, between the two halves of the turn.
        _characterBox!.Text = next;
        _planerator.RotationZ = 180;
        _planerator.RotationY = 180;

        for (var i = 100; i <= 180; i += 10)
        {
            _planerator.RotationX = i;
            await Task.Delay(speed);
        }
    }

    /// <summary>
    /// Returns null before the template has been applied.
    /// </summary>
    public TextBlock? GetCharacterBox()
    {
        return _characterBox;
    }
}
