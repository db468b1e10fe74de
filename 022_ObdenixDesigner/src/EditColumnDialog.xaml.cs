/*
 * Modal dialog for editing a table column's name and data type. The constructor maps the column's
 * CLR type to a DataElementInfoTypes value (bool to Boolean, double to Number, anything else to
 * String) and keeps two validation delegates supplied by the caller. On OK the dialog asks both
 * delegates and closes with a true result only if both accept. The two properties raise
 * PropertyChanged so that the XAML bindings can follow edits.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditColumnDialog.xaml
    /// </summary>
    public partial class EditColumnDialog : ObdenixWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplied by the caller to accept or reject the typed column name; a false result keeps
        /// the dialog open.
        /// </summary>
        public delegate bool ColumnNameValidation(string value);

        /// <summary>
        /// Supplied by the caller to decide whether the column's existing values can be converted
        /// to the chosen type.
        /// </summary>
        public delegate bool DataConversionValidation(DataElementInfoTypes dataType);

        private readonly ColumnNameValidation _columnNameValidation;
        private readonly DataConversionValidation _dataConversionValidation;

        private string _columnName;

        /// <summary>
        /// The new modifier hides any PropertyChanged member of ObdenixWindow, so OnPropertyChanged
        /// raises only this event and never the base one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string ColumnName
        {
            get { return _columnName; }
            set
            {
                // Notifies only on a real change, so reassigning the same name raises nothing.
                if (_columnName != value)
                {
                    _columnName = value;
                    OnPropertyChanged("ColumnName");
                }
            }
        }

        private DataElementInfoTypes _dataType;

        public DataElementInfoTypes DataType
        {
            get { return _dataType; }
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    OnPropertyChanged("DataType");
                }
            }
        }

        public EditColumnDialog(string columnName, Type dataType,
            ColumnNameValidation columnNameValidation, DataConversionValidation dataConversionValidation)
        {
            InitializeComponent();
            ColumnName = columnName;
            _columnNameValidation = columnNameValidation;
            _dataConversionValidation = dataConversionValidation;

            // Only bool and double are matched, so a typeof(int) or typeof(DateTime) column starts
            // out as String.
            if (dataType == typeof (bool))
            {
                DataType = DataElementInfoTypes.Boolean;
            }
            else if (dataType == typeof (double))
            {
                DataType = DataElementInfoTypes.Number;
            }
            else
            {
                DataType = DataElementInfoTypes.String;
            }

            NameTextBox.Focus();
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Time is left out of the choices, and the constructor never assigns it either.
            DataTypeComboBox.ItemsSource = Enum.GetValues(typeof (DataElementInfoTypes))
                .Cast<DataElementInfoTypes>().Where(i => i != DataElementInfoTypes.Time);
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The && short-circuits, so when the name is rejected the conversion delegate is
                // not called at all.
                if (_columnNameValidation(ColumnName) && _dataConversionValidation(DataType))
                {
                    DialogResult = true;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
