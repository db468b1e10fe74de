/*
 * A health-check row control and three one-way converters, all driven by a DeviceHealthState
 * value. The control exposes its header texts, state, tooltip and action button settings as
 * dependency properties. When its action button handler runs, it re-raises the click as the
 * bubbling ActionButtonClick routed event. The converters map the state to an icon key string, to
 * a bool that is false only while Loading, and to a Visibility that is Visible only while Loading,
 * or the reverse when the parameter is "inverse". Each converter keeps no state and offers a
 * shared static Instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    public partial class DeviceHealthyCheckItem : UserControl
    {
        #region Routed events

        /// <summary>
        /// Bubble routing lets any ancestor handle clicks from many items with one handler and tell
        /// them apart by the event's Source.
        /// </summary>
        public static readonly RoutedEvent ActionButtonClickEvent = EventManager.RegisterRoutedEvent("ActionButtonClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceHealthyCheckItem));

        /// <summary>
        /// Standard CLR event wrapper, so XAML and code can attach handlers by name.
        /// </summary>
        public event RoutedEventHandler ActionButtonClick
        {
            add => AddHandler(ActionButtonClickEvent, value);
            remove => RemoveHandler(ActionButtonClickEvent, value);
        }

        #endregion

        #region Dependency property

        /// <summary>
        /// New items start in Loading, so until a state is set the bool converter gives false and
        /// the visibility converter takes its Loading branch.
        /// </summary>
        public static readonly DependencyProperty HealthyStateProperty = DependencyProperty.Register(nameof(HealthyState), typeof(DeviceHealthState), typeof(DeviceHealthyCheckItem), new FrameworkPropertyMetadata(DeviceHealthState.Loading));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(DeviceHealthyCheckItem), new FrameworkPropertyMetadata(null));
        
        public static readonly DependencyProperty HeaderInfoProperty = DependencyProperty.Register(nameof(HeaderInfo), typeof(string), typeof(DeviceHealthyCheckItem), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ErrorToolTipProperty = DependencyProperty.Register(nameof(ErrorToolTip), typeof(string), typeof(DeviceHealthyCheckItem), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty StateTextProperty = DependencyProperty.Register(nameof(StateText), typeof(string), typeof(DeviceHealthyCheckItem), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ActionButtonIconProperty = DependencyProperty.Register(nameof(ActionButtonIcon), typeof(string), typeof(DeviceHealthyCheckItem), new PropertyMetadata(null));

        /// <summary>
        /// Reads Collapsed until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty ActionButtonVisibilityProperty = DependencyProperty.Register(nameof(ActionButtonVisibility), typeof(Visibility), typeof(DeviceHealthyCheckItem), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Registered without metadata, so the command and its parameter default to null.
        /// </summary>
        public static readonly DependencyProperty ActionButtonCommandProperty = DependencyProperty.Register(nameof(ActionButtonCommand), typeof(ICommand), typeof(DeviceHealthyCheckItem));

        public static readonly DependencyProperty ActionButtonCommandParameterProperty = DependencyProperty.Register(nameof(ActionButtonCommandParameter), typeof(object), typeof(DeviceHealthyCheckItem));

        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue. Bindings and styles write the
        /// dependency property directly, so logic added to these setters would not run for them.
        /// </summary>
        public DeviceHealthState HealthyState
        {
            get => (DeviceHealthState)GetValue(HealthyStateProperty);
            set => SetValue(HealthyStateProperty, value);
        }

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
        
        public string HeaderInfo
        {
            get => (string)GetValue(HeaderInfoProperty);
            set => SetValue(HeaderInfoProperty, value);
        }

        public string StateText
        {
            get => (string)GetValue(StateTextProperty);
            set => SetValue(StateTextProperty, value);
        }

        public string ErrorToolTip
        {
            get => (string)GetValue(ErrorToolTipProperty);
            set => SetValue(ErrorToolTipProperty, value);
        }

        public string ActionButtonIcon
        {
            get => (string)GetValue(ActionButtonIconProperty);
            set => SetValue(ActionButtonIconProperty, value);
        }

        public Visibility ActionButtonVisibility
        {
            get => (Visibility)GetValue(ActionButtonVisibilityProperty);
            set => SetValue(ActionButtonVisibilityProperty, value);
        }

        public ICommand ActionButtonCommand
        {
            get => (ICommand)GetValue(ActionButtonCommandProperty);
            set => SetValue(ActionButtonCommandProperty, value);
        }

        public object ActionButtonCommandParameter
        {
            get => GetValue(ActionButtonCommandParameterProperty);
            set => SetValue(ActionButtonCommandParameterProperty, value);
        }

        #endregion
        
        public DeviceHealthyCheckItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The new args carry no source, so RaiseEvent sets this control as Source. The original
        /// args are not marked handled, so the underlying click keeps routing as well.
        /// </summary>
        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(DeviceHealthyCheckItem.ActionButtonClickEvent));
        }
    }

    [ValueConversion(typeof(DeviceHealthState), typeof(System.Windows.Media.Brush))]
    public class DeviceHealthyStateToIconConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed DeviceHealthState; a null value throws when unboxed.
            DeviceHealthState state = (DeviceHealthState)value;

            // Loading and Info share the warning key, Failed and CanNotCheck share the cross key,
            // Running gets the check key, and None gives null, which leaves the bound value empty.
            switch (state)
            {
                case DeviceHealthState.Loading:
                    return "pb_icon_status_warning";
                case DeviceHealthState.Failed:
                    return "pb_icon_status_cross";
                case DeviceHealthState.CanNotCheck:
                    return "pb_icon_status_cross";
                case DeviceHealthState.Info:
                    return "pb_icon_status_warning";
                case DeviceHealthState.Running:
                    return "pb_icon_status_check";
                case DeviceHealthState.None:
                    return null;
            }
            
            if ((bool)value)
            {
                return "pb_icon_status_check";
            }
            
            return "pb_icon_status_cross";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a binding that writes back gets NotSupportedException.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Shared instance; the converter holds no state, so one object can serve every binding.
        /// </summary>
        public static DeviceHealthyStateToIconConverter Instance = new DeviceHealthyStateToIconConverter();
    }

    [ValueConversion(typeof(DeviceHealthState), typeof(bool))]
    public class DeviceHealthyStateToBoolConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var state = (DeviceHealthState)value;

            // Only Loading maps to false; every other state, including None and Failed, maps to
            // true.
            if (state == DeviceHealthState.Loading)
                return false;

            return true;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Shared stateless instance, like the other converters.
        /// </summary>
        public static DeviceHealthyStateToBoolConverter Instance = new DeviceHealthyStateToBoolConverter();
    }

    [ValueConversion(typeof(DeviceHealthState), typeof(Visibility))]
    public class DeviceHealthyStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var state = (DeviceHealthState)value;
            
            // Exact, case-sensitive match on "inverse"; any other string or a null parameter gives
            // the normal mapping.
            if (((string)parameter) == "inverse")
            {
                // Inverse mode: Collapsed while Loading and Visible for every other state.
                return state == DeviceHealthState.Loading ? Visibility.Collapsed : Visibility.Visible;
            }
            
            // Normal mode: Visible only while Loading and Collapsed for every other state.
            return state == DeviceHealthState.Loading ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, like the other converters.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Shared stateless instance.
        /// </summary>
        public static DeviceHealthyStateToVisibilityConverter Instance = new DeviceHealthyStateToVisibilityConverter();
    }
}
