using System.Windows;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Wrapperklasse für <see cref="System.Windows.Forms.SaveFileDialog" />
    /// </summary>
    internal class SaveFileDialog
    {
        /// <summary>
        /// <see cref="System.Windows.Forms.SaveFileDialog" />
        /// </summary>
        private readonly System.Windows.Forms.SaveFileDialog _dialog;

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob der Dialog eine Warnung anzeigt,
        /// wenn eine nicht vorhandene Datei angegeben wird, oder legt diesen Wert fest.
        /// </summary>
        public bool CheckFileExists
        {
            // The options below are forwarded straight to the wrapped dialog, so setting them
            // after ShowDialog only affects the next call.
            get => _dialog.CheckFileExists;
            set => _dialog.CheckFileExists = value;
        }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob der Dialog beim Angeben eines nicht vorhandenen Pfades eine
        /// Warnung anzeigt, oder legt diesen Wert fest.
        /// </summary>
        public bool CheckPathExists
        {
            get => _dialog.CheckPathExists;
            set => _dialog.CheckPathExists = value;
        }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob der Dialog nur gültige Dateinamen zulässt, oder legt diesen
        /// Wert fest.
        /// </summary>
        public bool ValidateNames
        {
            get => _dialog.ValidateNames;
            set => _dialog.ValidateNames = value;
        }

        /// <summary>
        /// Ruft die Standarderweiterung ab, die vom Dialog für die verwendeten Dateien verwendet wird, oder legt
        /// diese fest.
        /// </summary>
        public string DefaultExt
        {
            get => _dialog.DefaultExt;
            set => _dialog.DefaultExt = value;
        }

        /// <summary>
        /// Ruft die vom Dialog verwendete Filterzeichenfolge für Dateierweiterungen ab oder legt diese fest.
        /// </summary>
        public string Filter
        {
            get => _dialog.Filter;
            set => _dialog.Filter = value;
        }

        /// <summary>
        /// Ruft den Dateinamen ab, der im Dialogfeld ausgewählt wurde,
        /// oder legt diesen fest.
        /// </summary>
        public string FileName
        {
            get => _dialog.FileName;
            set => _dialog.FileName = value;
        }

        /// <summary>
        /// Ruft den Titel im Dialog ab, der angezeigt wird, oder legt diesen fest.
        /// </summary>
        public string Title
        {
            // An empty or null title lets Windows show its default caption.
            get => _dialog.Title;
            set => _dialog.Title = value;
        }

        /// <summary>
        /// Ruft das anfängliche Verzeichnis ab, das vom Dialog angezeigt wird,
        /// oder legt dieses fest.
        /// </summary>
        public string InitialDirectory
        {
            get => _dialog.InitialDirectory;
            set => _dialog.InitialDirectory = value;
        }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob der Dialog automatisch eine Erweiterung zum Dateinamen hinzufügt,
        /// wenn der Benutzer keine angibt, oder legt diesen fest.
        /// </summary>
        public bool AddExtension
        {
            get => _dialog.AddExtension;
            set => _dialog.AddExtension = value;
        }

        /// <summary>
        /// Ruft einen Wert, der angibt, ob der Dialog vor dem Schließen das aktuelle Verzeichnis zurücksetzt, ab
        /// oder legt diesen fest.
        /// </summary>
        public bool RestoreDirectory
        {
            // When false, the process's current directory may stay at the folder the user picked,
            // which changes how later relative paths resolve.
            get => _dialog.RestoreDirectory;
            set => _dialog.RestoreDirectory = value;
        }

        #region Constructors

        /// <summary>
        ///  Initialisiert eine neue Instanz der Klasse <see cref="SaveFileDialog" />
        /// </summary>
        public SaveFileDialog()
        {
            // The wrapped dialog is never disposed here, so each instance keeps its Windows Forms
            // dialog alive until garbage collection.
            _dialog = new System.Windows.Forms.SaveFileDialog();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Führt einen allgemeinen Dialog mit einem bestimmten Besitzer aus.
        /// </summary>
        /// <param name="window">
        /// Das Besitzerfenster des Dialogs.
        /// </param>
        /// <returns><c>true</c>, wenn der Dialog mit OK bestätigt wurde, sonst <c>false</c>.</returns>
        public bool? ShowDialog(Window window)
        {
            // WPF windows are not IWin32Window, so the owner is passed through its HWND; this
            // makes the dialog modal to that window.
            var wrapped = new WindowWrapper(window);
            // Any result other than OK, including Cancel, yields false; the nullable return never
            // carries null.
            return _dialog.ShowDialog(wrapped) == System.Windows.Forms.DialogResult.OK;
        }

        #endregion
    }
}
