/*
 * Shows a dialog with a title, text body and up to three buttons (close, primary, secondary), each
 * optionally bound to a command. Callers set the properties and call ShowModal, which disables the
 * host page's window before showing this one. OnLoaded then sizes the dialog from the host, fills
 * defaults and wires the buttons through UpdateButton. A click runs the matching command if it can
 * execute, then closes the dialog, which re-enables the host.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Obdenix.Runtime
{
    internal partial class ContentDialog : Window
    {
        #region Props
        public string Content { get; set; }

        public string CloseButtonText { get; set; }

        public string PrimaryButtonText { get; set; }

        public string SecondaryButtonText { get; set; }

        public ICommand CloseButtonCommand { get; set; }

        public ICommand PrimaryButtonCommand { get; set; }

        public ICommand SecondaryButtonCommand { get; set; }
        #endregion

        #region Child Open

        /// <summary>
        /// Win32 call used by ShowModal to turn input to the host window off and back on.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

        #endregion

        #region Ctor

        public ContentDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                try

                {
                    // Minimums are set first so that, if the host lookup throws, the empty catch
                    // still leaves them in place; a host 1000 wide gives MaxWidth 800.
                    MinWidth = 450;
                    MinHeight = 250;
                    MaxWidth = Math.Round(RuntimePage.Current.ActualWidth * 0.8);
                    MaxHeight = Math.Round(RuntimePage.Current.ActualHeight * 0.85);
                }
                catch
                {
                }

                if (Title.IsNullOrEmpty())
                    Title = "Obdenix";
              

                if (Content.IsNullOrEmpty())
                    Content = "I like Obdenix!";
               

                TitleTextBlock.Text = Title;
                ContentTextBlock.Text = Content;

                // With no primary or secondary text only the close button shows, labelled "Close"
                // with no command; CloseButtonText and CloseButtonCommand are then ignored.
                if (PrimaryButtonText.IsNullOrWhiteSpace()
                    && SecondaryButtonText.IsNullOrWhiteSpace())
                {
                    UpdateButton(CloseButton, "Close", null);
                    return;
                }

                UpdateButton(CloseButton, CloseButtonText, CloseButtonCommand);
                UpdateButton(PrimaryButton, PrimaryButtonText, PrimaryButtonCommand);
                UpdateButton(SecondaryButton, SecondaryButtonText, SecondaryButtonCommand);
            });
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is System.Windows.Controls.Button button)
                {
                    if (button == CloseButton)
                    {
                        if (CloseButtonCommand != null && CloseButtonCommand.CanExecute(null))
                            CloseButtonCommand.Execute(null);
                    }
                    else if (button == PrimaryButton)
                    {
                        if (PrimaryButtonCommand != null && PrimaryButtonCommand.CanExecute(null))
                            PrimaryButtonCommand.Execute(null);
                    }
                    else if (button == SecondaryButton)
                    {
                        if (SecondaryButtonCommand != null && SecondaryButtonCommand.CanExecute(null))
                            SecondaryButtonCommand.Execute(null);
                    }
                }
            });

            // Runs whether or not a command executed, so every wired button closes the dialog.
            Close();
        }

        public void ShowModal()
        {
            IntPtr hostParentWindow = new WindowInteropHelper(RuntimePage.Current).Handle;
            EnableWindow(hostParentWindow, false);
            // Re-enables the host however the dialog closes; Show, not ShowDialog, is used, so
            // this method returns at once.
            Closing += (a, b) => EnableWindow(hostParentWindow, true);
            Show();
        }

        /// <summary>
        /// Blank text hides the button (Hidden keeps its layout space) and detaches OnButtonClick;
        /// otherwise the text becomes its label and the handler is attached.
        /// </summary>
        private void UpdateButton(System.Windows.Controls.Button button, string text, ICommand command)
        {
            if (text.IsNullOrWhiteSpace())
            {
                button.Content = string.Empty;
                button.Visibility = Visibility.Hidden;
                button.Click -= OnButtonClick;
            }
            else
            {
                button.Content = text;
                button.Visibility = Visibility.Visible;
                button.Click += OnButtonClick;
            }
        }
        #endregion
    }
}
