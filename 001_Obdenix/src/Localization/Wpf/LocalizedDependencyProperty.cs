using System;
using System.Windows;

namespace Obdenix.Localization
{
    /// <summary>
    /// A dependency property of a WPF object; the object is held weakly, so a closed window is not kept alive.
    /// </summary>
    public class LocalizedDependencyProperty : LocalizedProperty
    {
        private readonly WeakReference<DependencyObject> _target;

        public LocalizedDependencyProperty(DependencyObject target, DependencyProperty property)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            _target = new WeakReference<DependencyObject>(target);
            DependencyProperty = property ?? throw new ArgumentNullException(nameof(property));
        }

        public DependencyProperty DependencyProperty { get; }

        public override bool IsAlive => _target.TryGetTarget(out _);

        /// <summary>
        /// Sets the value on the object's own thread.
        /// </summary>
        public override void SetValue(object value)
        {
            if (!_target.TryGetTarget(out var target))
            {
                return;
            }

            if (target.CheckAccess())
            {
                target.SetValue(DependencyProperty, value);
            }
            else
            {
                target.Dispatcher.Invoke(() => target.SetValue(DependencyProperty, value));
            }
        }

        public override bool Equals(object obj)
        {
            return obj is LocalizedDependencyProperty other
                && other.DependencyProperty == DependencyProperty
                && _target.TryGetTarget(out var target)
                && other._target.TryGetTarget(out var otherTarget)
                && ReferenceEquals(target, otherTarget);
        }

        public override int GetHashCode()
        {
            return DependencyProperty.GetHashCode();
        }
    }

    public static partial class LocalizationManager
    {
        /// <summary>
        /// The dependency property of the object, to set a localized value on.
        /// </summary>
        public static LocalizedProperty Property(this DependencyObject target, DependencyProperty property)
        {
            return new LocalizedDependencyProperty(target, property);
        }

        /// <summary>
        /// Sets the dependency property of the object to the text of the resource key, and again on each <see cref="UpdateValues"/>.
        /// </summary>
        public static void SetResourceValue(this DependencyObject target, DependencyProperty property, string resourceKey)
        {
            SetResourceValue(Property(target, property), resourceKey);
        }
    }
}
