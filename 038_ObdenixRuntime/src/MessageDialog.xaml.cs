/*
 * Shows a dialog with a title, a text body and up to three buttons defined by a caption-to-command
 * map. OnLoaded sizes it relative to the host page, fills defaults and assigns the first three
 * entries of ButtonDefinitions to Button1..Button3. A click finds the command again by the
 * button's caption, runs it if allowed and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Runtime
{
    internal partial class MessageDialog : Window
    {
        #region Props

        public string Content { get; set; }

        /// <summary>
        /// Keys are button captions and also the lookup keys used on click, so each caption maps to
        /// one command; a null command makes the button only close the dialog.
        /// </summary>
        public IDictionary<string,ICommand> ButtonDefinitions { get; } = new Dictionary<string,ICommand>();

        #endregion

        #region Ctor

        public MessageDialog()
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

                // With no definitions, a single OK button with no command is shown.
                if (ButtonDefinitions.Count == 0)
                    ButtonDefinitions.Add("OK", null);

                int index = 0;
                var buttons = new[] { Button1, Button2, Button3 };
                foreach (var definition in ButtonDefinitions)
                {
                    // Entries past the third have no button and end the loop.
                    if (index > 2)
                        return;

                    UpdateButton(buttons[index], definition.Key, definition.Value);
                    index++;
                }
            });
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is System.Windows.Controls.Button button)
                {
                    // Take only the text string and not much ToString
                    if (ButtonDefinitions.TryGetValue(button.Content as string, out ICommand command))
                    {
                        if (command != null && command.CanExecute(null))
                            command.Execute(null);
                    }
                }
            });

            // Closes whether or not a command ran.
            Close();
        }

        private void UpdateButton(System.Windows.Controls.Button button, string text, ICommand command)
        {
            // Blank captions hide the button and detach the click handler.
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
