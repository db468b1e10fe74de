/*
 * Asks the user for one text value, optionally with a validation callback that runs when OK is
 * pressed. The XAML holds two text boxes, a plain one and a validating one. Each constructor chain
 * ends in one of two full constructors, which set the bound title, prompt, default value and
 * description, pick one box into _inputTextBox, make it visible and focus it. Later code, such as
 * the multiline setup and the OK handler, reaches the chosen box only through that field. On
 * Loaded, the Text binding of the validating box is cleared when that box is hidden.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for GeneralTextInputDialog.xaml
    /// </summary>
    public partial class GeneralTextInputDialog : ObdenixWindow,  System.ComponentModel.INotifyPropertyChanged
    {
        public delegate bool Validation(string value);

        /// <summary>
        /// Whichever of the two boxes was made visible; both full constructors set it, so later
        /// code can use it without checking which mode is active.
        /// </summary>
        private TextBox _inputTextBox;
        /// <summary>
        /// Stays null for the non-validating constructors, so OK always accepts there.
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
        
        private string _newText;
        public string NewText
        {
            get { return _newText; }
            set
            {
                if (_newText != value)
                {
                    _newText = value;
                    this.OnPropertyChanged("NewText");
                }
            }
        }

        private string _newValue;
        public string NewValue
        {
            get { return _newValue; }
            set
            {
                if (_newValue != value)
                {
                    _newValue = value;
                    this.OnPropertyChanged("NewValue");
                }
            }
        }

        private string _newDescription;
        public string NewDescription
        {
            get { return _newDescription; }
            set
            {
                if (_newDescription != value)
                {
                    _newDescription = value;
                    this.OnPropertyChanged("NewDescription");
                }
            }
        }
        
        /// <summary>
        /// Shortest form, with an empty default value and an empty description and no initial
        /// selection.
        /// </summary>
        public GeneralTextInputDialog(string title, string text, bool useValidTextBox)
            : this(title, string.Empty, text, string.Empty, useValidTextBox)
        {
        }

        public GeneralTextInputDialog(string title, string valueDefault, string text, bool useValidTextBox)
            : this(title, valueDefault, text, string.Empty, useValidTextBox)
        {
        }

        public GeneralTextInputDialog(string title, string valueDefault, string text, bool useValidTextBox, bool selectTextAtStart)
            : this(title, valueDefault, text, string.Empty, useValidTextBox, selectTextAtStart)
        {
        }

        /// <summary>
        /// Description form without selection; passes false for selectTextAtStart.
        /// </summary>
        public GeneralTextInputDialog(string title, string valueDefault, string text, string description, bool useValidTextBox)
            : this(title, valueDefault, text, description, useValidTextBox, false)
        {
        }

        /// <summary>
        /// Chains to the non-validating constructor first, so _inputTextBox is set before it is
        /// changed here. The window height is sized to its content, so it grows with the box
        /// height.
        /// </summary>
        public GeneralTextInputDialog(string title, string valueDefault, string text, bool useValidTextBox, bool isMultiline, double textBoxHeight, double dialogWidth)
            : this(title, valueDefault, text, string.Empty, useValidTextBox)
        {
            // Single-line use keeps the box settings made by the chained constructor.
            if (!isMultiline)
                return;

            // Lets Enter insert line breaks and wraps long lines within the fixed box height.
            _inputTextBox.AcceptsReturn = true;
            _inputTextBox.TextWrapping = TextWrapping.Wrap;
            _inputTextBox.Height = textBoxHeight;
            this.SizeToContent = SizeToContent.Height;
            this.Width = dialogWidth;
        }

        /// <summary>
        /// selectTextAtStart is honoured only for the plain box; the validating box is shown
        /// without a selection.
        /// </summary>
        public GeneralTextInputDialog(string title, string valueDefault, string text, string description, bool useValidTextBox, bool selectTextAtStart)
        {
            this.InitializeComponent();

            this.NewTitle = title;
            this.NewValue = valueDefault;
            this.NewText = text;
            this.NewDescription = description;

            if (useValidTextBox)
            {
                // Both boxes exist in the XAML, and only their visibility decides which one the
                // user sees.
                _inputTextBox = this.ValidInputTextBox;
                this.InputTextBox.Visibility = Visibility.Collapsed;
                this.ValidInputTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                _inputTextBox = this.InputTextBox;

                if (selectTextAtStart)
                {
                    _inputTextBox.SelectAll();
                }
            }

            _inputTextBox.Focus();
        }

        /// <summary>
        /// Callers that pass no useValidTextBox get the plain text box; the validation still runs on OK.
        /// </summary>
        public GeneralTextInputDialog(string title, string text, Validation validation, bool useValidTextBox = false)
            : this(title, string.Empty, text, string.Empty, validation, useValidTextBox)
        {
        }

        public GeneralTextInputDialog(string title, string valueDefault, string text, Validation validation, bool useValidTextBox = false)
            : this(title, valueDefault, text, string.Empty, validation, useValidTextBox)
        {
        }

        /// <summary>
        /// Full constructor for the validating forms; unlike the other full constructor, it stores
        /// the callback and takes no selectTextAtStart.
        /// </summary>
        public GeneralTextInputDialog(string title, string valueDefault, string text, string description, Validation validation, bool useValidTextBox)
        {
            this.InitializeComponent();

            this.NewTitle = title;
            this.NewValue = valueDefault;
            this.NewText = text;
            _validation = validation;
            this.NewDescription = description;
                
            if (useValidTextBox)
            {
                _inputTextBox = this.ValidInputTextBox;
                this.NewValue = this.ValidInputTextBox.Text;
                this.InputTextBox.Visibility = Visibility.Collapsed;
                this.ValidInputTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                _inputTextBox = this.InputTextBox;
            }

            _inputTextBox.Focus();
        }

        /// <summary>
        /// Raised by each property setter only when the value actually changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The check reads the visible box's Text directly, not NewValue, and on failure
                // the dialog simply stays open. Example: a callback that rejects empty text keeps
                // the dialog open while the box is blank. The call runs inside TryRun.
                if (_validation == null || _validation(_inputTextBox.Text))
                {
                    this.DialogResult = true;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Runs after construction, when the choice of box is final.
        /// </summary>
        private void GeneralTextInputDialog_Loaded(object sender, RoutedEventArgs e)
        {
            //Avoids exception, so it can be used in multiple dialogs
            if (ValidInputTextBox.Visibility == Visibility.Collapsed)
            {
                // Only the hidden validating box loses its binding; when it is the visible box,
                // its binding is kept.
                BindingOperations.ClearBinding(ValidInputTextBox, TextBox.TextProperty);
            }
        }
    }
}
