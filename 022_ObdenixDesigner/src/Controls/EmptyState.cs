/*
 * Holds the settings of an empty-state panel for its template to use: an image, the image's
 * maximum height, a corner radius, and the text, icon, visibility and command of one action
 * button. When the template is applied, InitializeTemplate finds the part named
 * "FirstActionButton" and re-raises its Click as the bubbling FirstActionButtonClick routed event.
 * It also derives the button's automation id from the control's own id. LinkButtonCommand is
 * created once per instance and opens a string parameter through ProcessHelper.OpenPath.
 */
using Obdenix.Common.Helpers;
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// This controls is used to show a empty state.
    /// </summary>
    internal class EmptyState : TemplateContentControl
    {
        /// <summary>
        /// Defaults to null. Nothing in this class executes it, so it takes effect only through
        /// whatever the template binds to it.
        /// </summary>
        public static readonly DependencyProperty FirstActionButtonCommandProperty = DependencyProperty.Register("FirstActionButtonCommand", 
            typeof(ICommand), 
            typeof(EmptyState), 
            new PropertyMetadata(null));

        /// <summary>
        /// Bubble routing lets any ancestor of the EmptyState handle the click without subscribing
        /// to the control itself.
        /// </summary>
        public static readonly RoutedEvent FirstActionButtonClickEvent = 
            EventManager.RegisterRoutedEvent("FirstActionButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmptyState));

        public static readonly DependencyProperty EmptyImageSourceProperty =
            DependencyProperty.Register("EmptyImageSource", typeof(ImageSource), typeof(EmptyState), new PropertyMetadata(null));

        /// <summary>
        /// The PositiveInfinity default leaves the image height unlimited until a value is set.
        /// </summary>
        public static readonly DependencyProperty EmptyImageMaxHeightProperty =
            DependencyProperty.Register("EmptyImageMaxHeight", typeof(double), typeof(EmptyState), new PropertyMetadata(double.PositiveInfinity));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(EmptyState), new PropertyMetadata(new CornerRadius()));
        
        /// <summary>
        /// Defaults to Visible, so the action button is shown unless this is changed.
        /// </summary>
        public static readonly DependencyProperty FirstActionButtonVisibilityProperty =
            DependencyProperty.Register(nameof(FirstActionButtonVisibility), typeof(Visibility), typeof(EmptyState), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty FirstActionButtonTextProperty =
            DependencyProperty.Register(nameof(FirstActionButtonText), typeof(string), typeof(EmptyState), new PropertyMetadata(null));

        public static readonly DependencyProperty FirstActionButtonIconProperty =
            DependencyProperty.Register(nameof(FirstActionButtonIcon), typeof(string), typeof(EmptyState), new PropertyMetadata(string.Empty));
        
        /// <summary>
        /// Initializes the <see cref="EmptyState" /> class.
        /// </summary>
        static EmptyState()
        {
            // Makes WPF look up the default style keyed by the EmptyState type, so the control
            // takes the template from that style and not from its base class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EmptyState), new FrameworkPropertyMetadata(typeof(EmptyState)));
        }

        /// <summary>
        /// Get-only and assigned once in the constructor, so every binding sees the same command
        /// instance for the control's lifetime.
        /// </summary>
        public ICommand LinkButtonCommand { get; }

        public ICommand FirstActionButtonCommand
        {
            get => (ICommand)GetValue(FirstActionButtonCommandProperty);
            set => SetValue(FirstActionButtonCommandProperty, value);
        }

        public event RoutedEventHandler FirstActionButtonClick
        {
            add => AddHandler(FirstActionButtonClickEvent, value);
            remove => RemoveHandler(FirstActionButtonClickEvent, value);
        }

        public ImageSource EmptyImageSource
        {
            get => (ImageSource)GetValue(EmptyImageSourceProperty);
            set => SetValue(EmptyImageSourceProperty, value);
        }

        public double EmptyImageMaxHeight
        {
            get => (double)GetValue(EmptyImageMaxHeightProperty);
            set => SetValue(EmptyImageMaxHeightProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
        
        public Visibility FirstActionButtonVisibility
        {
            get => (Visibility)GetValue(FirstActionButtonVisibilityProperty);
            set => SetValue(FirstActionButtonVisibilityProperty, value);
        }

        public string FirstActionButtonText
        {
            get => (string)GetValue(FirstActionButtonTextProperty);
            set => SetValue(FirstActionButtonTextProperty, value);
        } 

        public string FirstActionButtonIcon
        {
            get => (string)GetValue(FirstActionButtonIconProperty);
            set => SetValue(FirstActionButtonIconProperty, value);
        }

        /// <summary>
        /// Reassigned on every InitializeTemplate call. It stays null when the template has no
        /// usable part by that name.
        /// </summary>
        protected ValriMexButton FirstActionButton { get; set; }

        /// <summary>
        /// Called during initialisation.
        /// </summary>
        public EmptyState()
        {
            LinkButtonCommand = new RelayCommand(OnLinkButtonCommandExecuted);
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The `as` cast gives null when the part is missing or is not a ValriMexButton, and
            // the early return then leaves the control without button wiring.
            FirstActionButton = GetTemplateChild("FirstActionButton") as ValriMexButton;

            if (FirstActionButton == null)
            {
                return;
            }

            FirstActionButton.Click += OnFirstActionButtonClick;
            
            // The button's id is set only when the owner has a non-empty id. For example, an owner
            // id of "EmptyHome" gives "EmptyHome_ActionButton".
            var ownerId = AutomationProperties.GetAutomationId(this);
            if (!string.IsNullOrEmpty(ownerId))
            {
                AutomationProperties.SetAutomationId(FirstActionButton, ownerId + "_ActionButton");
            }
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
        }

        protected virtual void OnFirstActionButtonClick(object sender, RoutedEventArgs e)
        {
            // Handlers receive a fresh RoutedEventArgs, not the button's original click arguments.
            RaiseEvent(new RoutedEventArgs(FirstActionButtonClickEvent));
        }
        
        private void OnLinkButtonCommandExecuted(object url)
        {
            // A null or non-string parameter is ignored, so binding the command with no parameter
            // does nothing.
            if (url is string urlString)
            {
                ProcessHelper.OpenPath(urlString);
            }
        }
    }
}
