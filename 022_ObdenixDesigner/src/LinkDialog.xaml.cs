/*
 * Shows a message with a type icon, a link label, and buttons that copy or open the stored link or
 * close the window. The constructor sets the text, icon, button caption, title and Link, and
 * swallows any failure so the window is still shown. Loaded focuses OK, and every resize
 * re-centres the window vertically in the work area.
 */
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using System;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for LinkDialog.xaml
    /// </summary>
    public partial class LinkDialog : ObdenixWindow
    {
        public enum MessageBoxType
        {
            Warning,
            Error,
            Info
        }

        public string Text { get; set; }
        public string Link { get; set; }
        public string LinkText { get; set; }
        public MessageBoxType Type { get; set; }

        public LinkDialog(string text, string title, string linkText, string link ,MessageBoxType type)
        {
            try
            { 
                InitializeComponent();

                this.GeneralText.Text = text;
                this.Type = type;
               
                // Each type maps to an icon packed in the assembly's resources; the default branch
                // leaves IconImage.Source unchanged.
                switch (this.Type)
                {
                    case MessageBoxType.Error:
                        this.IconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new
                            Uri("/Obdenix.Designer;component/Resources/Images/EmptyState/EmptyState_ErrorDialog.png", UriKind.Relative));
                        break;
                    case MessageBoxType.Info:
                        this.IconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new
                            Uri("/Obdenix.Designer;component/Resources/Images/EmptyState/EmptyState_InfoDialog.png", UriKind.Relative));
                        break;
                    case MessageBoxType.Warning:
                        this.IconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new
                            Uri("/Obdenix.Designer;component/Resources/Images/EmptyState/EmptyState_WarningDialog.png", UriKind.Relative));
                        break;
                    default:
                        break;
                }

                this.LinkButton.Content = linkText;

                this.Title = title;
                // Link is read later by both the copy button and the open button.
                this.Link = link;
            }
            catch
            {
                // intentionally left blank
                // do not let window not being shown
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            try
            {
                this.OkButton.Focus();
            }
            catch(Exception ex)
            {
                // A focus failure is logged and the dialog carries on.
                LogHelper.Error(ex);
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies the raw link; a clipboard error is reported in an error box owned by this
                // window.
                Clipboard.SetText(this.Link);
            }
            catch(Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: a work area 1040 high and a window 400 high give Top = 320. Running on each
            // size change keeps the window centred as its content grows or shrinks.
            this.Top = (SystemParameters.WorkArea.Height - this.ActualHeight) / 2;
        }

        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the stored Link, not the button caption, through ProcessHelper.
            this.TryRunWithDispatcher(() =>
            {
                ProcessHelper.OpenPath(this.Link);
            });
        }
    }
}
