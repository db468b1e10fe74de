/*
 * Extension methods that attach or detach a value-changed handler for one dependency property on
 * one object, through DependencyPropertyDescriptor. A null object, or a property with no
 * descriptor for the object's type, is ignored. Detaching needs the same delegate that was
 * attached.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Controls.Helpers
{
    public static class DependencyObjectHelper
    {
        public static void RegisterPropertyChangedCallback(this DependencyObject? value, DependencyProperty property, EventHandler callback)
        {
            if (value == null)
                return;

            DependencyPropertyDescriptor
                .FromProperty(property, value.GetType())
                ?.AddValueChanged(value, callback);
        }

        public static void UnregisterPropertyChangedCallback(this DependencyObject? value, DependencyProperty property, EventHandler callback)
        {
            if (value == null)
                return;

            DependencyPropertyDescriptor
                .FromProperty(property, value.GetType())
                ?.RemoveValueChanged(value, callback);
        }
    }
}
