/*
 * Shows a list of label/name pairs for editing and closes with a true result only when every name
 * passes an optional check. The constructor copies the caller's tuples into NameEntry objects held
 * in NameEntries, sets the title and column headers, and only then makes the window its own data
 * context. OK runs the check over each entry's Name, while Cancel closes with false.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for GeneralListInputDialog.xaml
    /// </summary>
    public partial class GeneralListInputDialog : ObdenixWindow, INotifyPropertyChanged
    {
        public delegate bool Validation(string value);
        
        /// <summary>
        /// Plain holder for one row; unlike the dialog it raises no change notifications, so values
        /// assigned to it in code after the view has read them are not pushed to the view.
        /// </summary>
        public class NameEntry
        {
            public NameEntry(string label, string name)
            {
                Label = label;
                Name = name;
            }

            public string Label { get; set; }
            public string Name { get; set; }
        }

        public ObservableCollection<NameEntry> NameEntries { get; set; }

        /// <summary>
        /// Null means every entry is accepted.
        /// </summary>
        private readonly Validation _validation;

        private string _newTitle;
        public string NewTitle
        {
            get { return _newTitle; }
            set
            {
                if (_newTitle != value)
                {
                    _newTitle = value;
                    this.OnPropertyChanged("NewTitle");
                }
            }
        }

        private string _headerLabel;
        public string HeaderLabel
        {
            get { return _headerLabel; }
            set
            {
                if (_headerLabel != value)
                {
                    _headerLabel = value;
                    this.OnPropertyChanged("HeaderLabel");
                }
            }
        }

        private string _headerName;
        public string HeaderName
        {
            get { return _headerName; }
            set
            {
                if (_headerName != value)
                {
                    _headerName = value;
                    this.OnPropertyChanged("HeaderName");
                }
            }
        }

        public GeneralListInputDialog(string title, string headerLabel, string headerName, List<(string label, string name)> entries, Validation validation = null)
        {
            this.InitializeComponent();

            NewTitle = title;
            HeaderLabel = headerLabel;
            HeaderName = headerName;
            _validation = validation;

            // Filled before DataContext is set, because assigning NameEntries raises no change
            // event and a later assignment would not reach bindings that were already resolved.
            NameEntries = new ObservableCollection<NameEntry>(entries.Select(entry => new NameEntry(entry.label, entry.name)).ToList());

            this.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // If any Name fails, the window stays open without a message. An empty list passes,
            // since All is true when there are no elements. Example: names "a" and "" with a check
            // that rejects empty text leave the dialog open.
            if (NameEntries.All(entry => _validation == null || _validation(entry.Name)))
            {
                this.DialogResult = true;
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
