/*
 * Maps a WPF control to the script member descriptor that exposes it under its name. Four control
 * kinds get a dedicated descriptor, and every other control gets a generic descriptor built from
 * its type.
 */
using System.Windows;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
    internal static class FrameworkElementExtensions
    {
        public static IMemberDescriptor ToMemberDescriptor(this FrameworkElement control)
        {
            control.GetOrThrowIfNull(nameof(control));

            // The checks run in order and the first match wins, so a subclass that matches more
            // than one check gets the earliest descriptor.
            if (control is ObdenixTile)
                return new ObdenixTileDescriptor(control.Name);

            if (control is ObdenixItemsControl)
                return new ObdenixItemsControlDescriptor(control.Name);

            if (control is ObdenixLiveTileBox)
                return new ObdenixLiveTileBoxDescriptor(control.Name);

            if (control is ObdenixPowerBiTile)
                return new ObdenixPowerBiTileDescriptor(control.Name);

            // The fallback passes the concrete runtime type rather than FrameworkElement.
            var type = control.GetType();
            return new ControlDescriptor(control.Name, type);
        }
    }
}
