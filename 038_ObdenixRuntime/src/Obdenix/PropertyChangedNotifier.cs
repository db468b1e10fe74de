using System.Windows;
using System.Windows.Data;

namespace Obdenix
{
    /// <summary>
    /// Watches one dependency property of one object through a one-way binding and raises
    /// <see cref="ValueChanged"/> whenever its value changes. Dispose ends the watch.
    /// </summary>
    public sealed class PropertyChangedNotifier : DependencyObject, IDisposable
    {
        private static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(PropertyChangedNotifier), new FrameworkPropertyMetadata(null, OnValueChanged));

        private readonly WeakReference<DependencyObject> _propertySource;

        public PropertyChangedNotifier(DependencyObject propertySource, DependencyProperty property)
        {
            if (propertySource == null)
                throw new ArgumentNullException(nameof(propertySource));
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            _propertySource = new WeakReference<DependencyObject>(propertySource);
            BindingOperations.SetBinding(this, ValueProperty, new Binding
            {
                Path = new PropertyPath(property),
                Mode = BindingMode.OneWay,
                Source = propertySource
            });
        }

        public event EventHandler ValueChanged;

        public DependencyObject PropertySource => _propertySource.TryGetTarget(out var source) ? source : null;

        public object Value => GetValue(ValueProperty);

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var notifier = (PropertyChangedNotifier)d;
            notifier.ValueChanged?.Invoke(notifier, EventArgs.Empty);
        }

        public void Dispose() => BindingOperations.ClearBinding(this, ValueProperty);
    }
}
