/*
 * Defines a reusable health row control whose header, state, state text and optional action button
 * are all dependency properties that can be bound. The button's command and parameter are exposed,
 * and a click handler re-raises the click as a bubbling ActionButtonClick routed event, so
 * containers can react without holding a reference to the row.
 */
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    public partial class DeviceHealthyCheckItem
    {
        #region Fields

        /// <summary>
        /// Defaults to Loading, so a row shows the loading state until a value is bound or set.
        /// </summary>
        public static readonly DependencyProperty HealthyStateProperty =
            DependencyProperty.Register("HealthyState", typeof(DeviceHealthState), typeof(DeviceHealthyCheckItem),
                new FrameworkPropertyMetadata(DeviceHealthState.Loading));

        /// <summary>
        /// Header and StateText both default to null.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string),
            typeof(DeviceHealthyCheckItem), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty StateTextProperty = DependencyProperty.Register("StateText",
            typeof(string), typeof(DeviceHealthyCheckItem), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Registered with empty metadata, so the icon defaults to null.
        /// </summary>
        public static readonly DependencyProperty ActionButtonIconProperty = DependencyProperty.Register("ActionButtonIcon", typeof(string), typeof(DeviceHealthyCheckItem), new PropertyMetadata());

        /// <summary>
        /// Collapsed by default, so the action button stays hidden unless a caller makes it
        /// visible.
        /// </summary>
        public static readonly DependencyProperty ActionButtonVisibilityProperty = DependencyProperty.Register("ActionButtonVisibility", typeof(Visibility), typeof(DeviceHealthyCheckItem), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Registered without metadata, so the command and its parameter default to null.
        /// </summary>
        public static readonly DependencyProperty ActionButtonCommandProperty =
            DependencyProperty.Register("ActionButtonCommand", typeof(ICommand), typeof(DeviceHealthyCheckItem));

        public static readonly DependencyProperty ActionButtonCommandParameterProperty =
            DependencyProperty.Register("ActionButtonCommandParameter", typeof(object), typeof(DeviceHealthyCheckItem));

        /// <summary>
        /// Bubbles, so a handler on any ancestor receives clicks from every row inside it.
        /// </summary>
        public static readonly RoutedEvent ActionButtonClickEvent = EventManager.RegisterRoutedEvent(
            "ActionButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceHealthyCheckItem));

        #endregion

        #region Events

        public event RoutedEventHandler ActionButtonClick
        {
            // The CLR event only adds and removes routed handlers; there is no backing delegate
            // field.
            add => AddHandler(ActionButtonClickEvent, value);
            remove => RemoveHandler(ActionButtonClickEvent, value);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The CLR wrappers only call GetValue and SetValue; bindings and styles bypass them, so
        /// logic placed in a setter would not run for bound values.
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

        public string StateText
        {
            get => (string)GetValue(StateTextProperty);
            set => SetValue(StateTextProperty, value);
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

        #region Constructor

        public DeviceHealthyCheckItem()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            // Raises new args with this control as the source; the original click args are not
            // passed on, and their Handled state is not changed.
            RaiseEvent(new RoutedEventArgs(ActionButtonClickEvent));
        }

        #endregion
    }
}
