/*
 * Exposes the Windows Forms open-file dialog through a WPF-style API: each property forwards to
 * the inner dialog, and ShowDialog parents it to a WPF window through WindowWrapper. Callers set
 * the options before ShowDialog and read FileName or FileNames afterwards to get the selection.
 */
using System.Windows;


namespace Obdenix.Designer
{
    internal class OpenFileDialog
    {
        /// <summary>
        /// Created once in the constructor and reused, so settings and the last selection stay on
        /// the instance between calls.
        /// </summary>
        private readonly System.Windows.Forms.OpenFileDialog _dialog;

        public bool CheckFileExists
        {
            get => _dialog.CheckFileExists;
            set => _dialog.CheckFileExists = value;
        }
        public bool CheckPathExists
        {
            get => _dialog.CheckPathExists;
            set => _dialog.CheckPathExists = value;
        }
        public bool ValidateNames
        {
            get => _dialog.ValidateNames;
            set => _dialog.ValidateNames = value;
        }
        public bool Multiselect
        {
            get => _dialog.Multiselect;
            set => _dialog.Multiselect = value;
        }
        public string DefaultExt
        {
            get => _dialog.DefaultExt;
            set => _dialog.DefaultExt = value;
        }
        public string Filter
        {
            get => _dialog.Filter;
            set => _dialog.Filter = value;
        }
        /// <summary>
        /// Counts from 1, as on the Windows Forms dialog.
        /// </summary>
        public int FilterIndex
        {
            get => _dialog.FilterIndex;
            set => _dialog.FilterIndex = value;
        }
        public string FileName
        {
            get => _dialog.FileName;
            set => _dialog.FileName = value;
        }
        /// <summary>
        /// Read-only; with Multiselect on it holds every chosen path, while FileName holds the
        /// first one.
        /// </summary>
        public string[] FileNames => _dialog.FileNames;
        public string Title
        {
            get => _dialog.Title;
            set => _dialog.Title = value;
        }
        public string InitialDirectory
        {
            get => _dialog.InitialDirectory;
            set => _dialog.InitialDirectory = value;
        }
        public bool AddExtension
        {
            get => _dialog.AddExtension;
            set => _dialog.AddExtension = value;
        }
        public bool RestoreDirectory
        {
            get => _dialog.RestoreDirectory;
            set => _dialog.RestoreDirectory = value;
        }

        public OpenFileDialog()
        {
            _dialog = new System.Windows.Forms.OpenFileDialog();
        }

        public bool? ShowDialog(Window window)
        {
            var result = _dialog.ShowDialog(new WindowWrapper(window));
            // Only DialogResult.OK maps to true; any other result gives false.
            return result == System.Windows.Forms.DialogResult.OK;
        }
    }
}
