/*
 * A RetroFlipperNT subclass with no added behaviour. It inherits that type's default style key.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;

namespace Obdenix.Runtime.Controls
{
    public class RetroFlipper : RetroFlipperNT
    {
        public RetroFlipper()
        {
        }
    }
}
