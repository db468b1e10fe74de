/*
 * Base class for editors that receive a DesignPropertyInfo through the PropertyInfo dependency
 * property. The static change callback passes the old and new values to a virtual hook. By default
 * that hook makes the new value the control's DataContext, so XAML bindings resolve against it.
 * Setting PropertyInfo to null keeps the previous DataContext.
 */
using Obdenix.Designer.DataModels;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public abstract class ControlEditorBase : UserControl
    {
        public static readonly DependencyProperty PropertyInfoProperty = DependencyProperty.Register("PropertyInfo",
            typeof(DesignPropertyInfo),
            typeof(ControlEditorBase),
            new UIPropertyMetadata(null, PropertyInfoPropertyChanged));

        public DesignPropertyInfo PropertyInfo
        {
            get { return (DesignPropertyInfo)GetValue(PropertyInfoProperty); }
            set { SetValue(PropertyInfoProperty, value); }
        }

        private static void PropertyInfoPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by every instance, so it casts the sender and
            // ignores other types.
            var elem = o as ControlEditorBase;
            if (elem == null)
                return;

            elem.OnPropertyInfoPropertyChanged((DesignPropertyInfo)e.OldValue, (DesignPropertyInfo)e.NewValue);
        }

        /// <summary>
        /// An override that does not call this base method leaves DataContext unchanged.
        /// </summary>
        protected virtual void OnPropertyInfoPropertyChanged(DesignPropertyInfo oldValue,
            DesignPropertyInfo newValue)
        {
            UpdatePropertyInfo();
        }

        private void UpdatePropertyInfo()
        {
            if (PropertyInfo == null)
                return;

            DataContext = PropertyInfo;
        }
    }
}
