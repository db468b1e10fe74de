using System;
using System.Reflection;

namespace Obdenix.Localization
{
    /// <summary>
    /// A plain (CLR) property of an object, set through reflection; the object is held weakly.
    /// </summary>
    public class LocalizedClrProperty : LocalizedProperty
    {
        private readonly WeakReference _target;

        public LocalizedClrProperty(object target, PropertyInfo property)
        {
            _target = new WeakReference(target ?? throw new ArgumentNullException(nameof(target)));
            PropertyInfo = property ?? throw new ArgumentNullException(nameof(property));
        }

        public PropertyInfo PropertyInfo { get; }

        public override bool IsAlive => _target.IsAlive;

        public override void SetValue(object value)
        {
            var target = _target.Target;
            if (target != null)
            {
                PropertyInfo.SetValue(target, value);
            }
        }

        public override bool Equals(object obj)
        {
            return obj is LocalizedClrProperty other
                && other.PropertyInfo == PropertyInfo
                && _target.Target is { } target
                && ReferenceEquals(target, other._target.Target);
        }

        public override int GetHashCode()
        {
            return PropertyInfo.GetHashCode();
        }
    }

    public static partial class LocalizationManager
    {
        /// <summary>
        /// The property of the object, to set a localized value on.
        /// </summary>
        public static LocalizedProperty Property(object target, PropertyInfo property)
        {
            return new LocalizedClrProperty(target, property);
        }
    }
}
