using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ShowHidePasswordBox.xaml
    /// </summary>
    public partial class ShowHidePasswordBox : UserControl, IFontBasedControl
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(nameof(Password), typeof(string), typeof(ShowHidePasswordBox),
                                        new FrameworkPropertyMetadata(string.Empty, PasswordPropertyChangedCallback));

        public static readonly DependencyProperty IsReadonlyProperty =
            DependencyProperty.Register(nameof(IsReadonly), typeof(bool), typeof(ShowHidePasswordBox),
                                        new FrameworkPropertyMetadata(false, IsReadonlyPropertyPropertyChangedCallback));

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public bool IsReadonly
        {
            get => (bool)GetValue(IsReadonlyProperty);
            set => SetValue(IsReadonlyProperty, value);
        }

        public static readonly DependencyProperty AutomationIdPrefixProperty =
            DependencyProperty.Register(nameof(AutomationIdPrefix), typeof(string), typeof(ShowHidePasswordBox),
                new PropertyMetadata(string.Empty, OnAutomationIdPrefixChanged));

        public string AutomationIdPrefix
        {
            get => (string)GetValue(AutomationIdPrefixProperty);
            set => SetValue(AutomationIdPrefixProperty, value);
        }

        private static void OnAutomationIdPrefixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ShowHidePasswordBox control && control.IsLoaded)
                control.ApplyAutomationIds();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ApplyAutomationIds();
        }

        private void ApplyAutomationIds()
        {
            string prefix = !string.IsNullOrEmpty(AutomationIdPrefix) ? AutomationIdPrefix
                : !string.IsNullOrEmpty(AutomationProperties.GetAutomationId(this)) ? AutomationProperties.GetAutomationId(this)
                : GetType().Name;
            AutomationProperties.SetAutomationId(PasswordField, $"{prefix}_PasswordBox");
            AutomationProperties.SetAutomationId(TextField, $"{prefix}_TextBox");
            AutomationProperties.SetAutomationId(PathIconToggleButton, $"{prefix}_ToggleVisibility");
        }

        public event EventHandler PasswordChanged;

        /// <summary>
        /// The hard cast means the null check never fails. Both the TextBox and the PasswordBox are synced here.
        /// </summary>
        private static void PasswordPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ShowHidePasswordBox control = (ShowHidePasswordBox)d;
            if (control != null)
            {
                control.TextField.Text = control.Password;
                if (control.PasswordField.Password != (control.Password ?? string.Empty))
                    control.PasswordField.Password = control.Password ?? string.Empty;
                control.PasswordChanged?.Invoke(control, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Read-only blocks hit-testing on the PasswordBox and sets IsReadOnly on the TextBox,
        /// which keeps selection and copying available there.
        /// </summary>
        private static void IsReadonlyPropertyPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ShowHidePasswordBox control = (ShowHidePasswordBox)d;
            if (control != null)
            {
                control.PasswordField.IsHitTestVisible = !control.IsReadonly;
                control.TextField.IsReadOnly = control.IsReadonly;
            }
        }

        public ShowHidePasswordBox()
        {
            InitializeComponent();
            this.PasswordField.Password = this.Password;
        }

        /// <summary>
        /// The two fields share one grid cell, so exactly one of them is visible at a time.
        /// </summary>
        private void PathIconToggleButton_Toggle(object sender, RoutedEventArgs e)
        {
            if ((((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked)==true))
            {
                PasswordField.Visibility = Visibility.Collapsed;
                TextField.Visibility = Visibility.Visible;
            }
            else
            {
                PasswordField.Visibility = Visibility.Visible;
                TextField.Visibility = Visibility.Collapsed;
            }
        }

        public void SelectAll()
        {
            this.PasswordField.SelectAll();
        }

        /// <summary>
        /// The equality guard stops the loop where setting Password writes TextField.Text, which
        /// raises this handler again.
        /// </summary>
        private void TextField_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((sender as System.Windows.Controls.TextBox).Text == Password) return;

            Password = (sender as System.Windows.Controls.TextBox).Text;
        }

        /// <summary>
        /// Hides the inherited non-virtual Focus and gives focus to whichever field is visible; it
        /// returns false only when both are collapsed.
        /// </summary>
        public bool Focus()
        {
            if (TextField.Visibility == Visibility.Visible)
                TextField.Focus();
            else if (this.PasswordField.Visibility == Visibility.Visible)
                this.PasswordField.Focus();
            else
                return false;

            return true;
        }

        public string Font { get; set; }
    }
}
