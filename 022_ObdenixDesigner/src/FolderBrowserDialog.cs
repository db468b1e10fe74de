/*
 * Wraps the Windows Forms folder picker for WPF callers. Its properties pass straight through to
 * the inner dialog, and ShowDialog parents the picker to a WPF window through WindowWrapper and
 * turns the result into a bool.
 */
using System.Windows;


namespace Obdenix.Designer
{
    internal class FolderBrowserDialog
    {
        
        private readonly System.Windows.Forms.FolderBrowserDialog _dialog;

        public string Description
        {
            get => _dialog.Description;
            set => _dialog.Description = value;
        }
        public string SelectedPath
        {
            get => _dialog.SelectedPath;
            set => _dialog.SelectedPath = value;
        }
        public bool ShowNewFolderButton
        {
            get => _dialog.ShowNewFolderButton;
            set => _dialog.ShowNewFolderButton = value;
        }

        public FolderBrowserDialog()
        {
            _dialog = new System.Windows.Forms.FolderBrowserDialog();
        }

        public bool? ShowDialog(Window window)
        {
            var result = _dialog.ShowDialog(new WindowWrapper(window));
            // Only OK gives true; Cancel and every other result give false, and null is never
            // returned despite the nullable type.
            return result == System.Windows.Forms.DialogResult.OK;
        }
    }
}
