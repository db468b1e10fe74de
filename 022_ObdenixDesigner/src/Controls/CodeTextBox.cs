/*
 * A templated WPF control that edits one value, which can be plain text, a password, a boolean
 * checkbox, or code text that ScriptHelper.ContainsCode recognises. The Text dependency property
 * holds the value. Before the template is applied, a change is parked in _text and later pushed
 * into the template parts by UpdateVisual. After that, OnTextChanged sends it straight to
 * UpdateText, which decides which part is shown and what it displays. The Text getter reads the
 * value back from Script or from the visible part and writes it into the property when it differs.
 * User edits raise TextChanged on each change and InputChanged when an edit is committed, and the
 * edit button opens a script dialog whose result is stored wrapped in "#{" and "}#".
 */
using Obdenix.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Value editor whose template must supply InputBox, PasswordInputBox, CheckBox, ClearButton
    /// and CodeEditButton; InitializeTemplate and the later handlers use the parts as they find
    /// them.
    /// </summary>
    internal class CodeTextBox : TemplateControl
    {
        /// <summary>
        /// Used as the default Placeholder, the text the boxes show while the value is code.
        /// </summary>
        public const string DefaultPlaceholderText = "Code defined";

        #region Events

        /// <summary>
        /// Bubbling event. For the text box it carries the real change list; for the password box,
        /// the checkbox, clearing and an accepted script it is raised with UndoAction.None and an
        /// empty change list.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(nameof(TextChanged), RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(CodeTextBox));

        public event TextChangedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        /// <summary>
        /// Raised when an edit is committed: the input or password box losing focus while enabled,
        /// a checkbox toggle, a clear, or an accepted script.
        /// </summary>
        public static readonly RoutedEvent InputChangedEvent = EventManager.RegisterRoutedEvent(nameof(InputChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CodeTextBox));

        public event RoutedEventHandler InputChanged
        {
            add { AddHandler(InputChangedEvent, value); }
            remove { RemoveHandler(InputChangedEvent, value); }
        }

        #endregion Events

        #region Dependency Properties

        /// <summary>
        /// Read when the template is initialised, to choose which part is shown and which handlers
        /// are wired, and again in UpdateText and the button handlers. It has no change callback,
        /// so a change after the template is applied does not rewire the parts.
        /// </summary>
        public static readonly DependencyProperty BoxTypeProperty = DependencyProperty.Register(nameof(BoxType), typeof(CodeTextBoxTypes),
            typeof(CodeTextBox), new PropertyMetadata(CodeTextBoxTypes.TextBox));

        /// <summary>
        /// Defaults to the empty string; every change goes through OnTextPropertyChanged to
        /// OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(CodeTextBox), new PropertyMetadata(string.Empty, OnTextPropertyChanged));

        /// <summary>
        /// UpdateText writes this into both boxes while the value is code, and it ignores an
        /// incoming text equal to it. A placeholder echoed back through the InputBox binding
        /// therefore leaves Script and the parts as they are.
        /// </summary>
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(nameof(Placeholder), typeof(string),
            typeof(CodeTextBox), new PropertyMetadata(DefaultPlaceholderText));

        /// <summary>
        /// Registered on this class with its own change callback, so that a change is pushed into
        /// the parts through UpdateEnabledState once the template is applied.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(nameof(IsEnabled), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(true, OnIsEnabledChanged));

        public static readonly DependencyProperty PassThisArgumentProperty = DependencyProperty.Register(nameof(PassThisArgument), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(false));

        /// <summary>
        /// Read in OnCodeEditButtonClick; a ControlInfo value there has its mock objects created.
        /// </summary>
        public static readonly DependencyProperty ThisArgumentProperty = DependencyProperty.Register(nameof(ThisArgument), typeof(object),
            typeof(CodeTextBox), new PropertyMetadata(null));

        /// <summary>
        /// Assembly-qualified or plain type name given as a string; OnCodeEditButtonClick resolves
        /// it with Type.GetType.
        /// </summary>
        public static readonly DependencyProperty ReturnTypeProperty = DependencyProperty.Register(nameof(ReturnType), typeof(string),
            typeof(CodeTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty UsePackageDataProperty = DependencyProperty.Register(nameof(UsePackageData), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(false));

        /// <summary>How the input box wraps its text.</summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(nameof(TextWrapping), typeof(TextWrapping),
            typeof(CodeTextBox), new PropertyMetadata(TextWrapping.NoWrap, (d, e) => { if (((CodeTextBox)d).InputBox is TextBox box) box.TextWrapping = (TextWrapping)e.NewValue; }));

        public TextWrapping TextWrapping
        {
            get => (TextWrapping)GetValue(TextWrappingProperty);
            set => SetValue(TextWrappingProperty, value);
        }

        /// <summary>
        /// The Azure, mail and OPC UA flags choose the LuaSnippetsAdditionalDataTypes passed to the
        /// script dialog, and the first one set wins in the order IoT Hub message, IoT Hub direct
        /// method, Event Hub, mail, OPC UA. This flag and UsePackageData are not read there.
        /// </summary>
        public static readonly DependencyProperty UseMqttMessageDataProperty = DependencyProperty.Register(nameof(UseMqttMessageData), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty UseAzureIotHubMessageDataProperty = DependencyProperty.Register(nameof(UseAzureIotHubMessageData), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty UseAzureIotHubDirectMethodDataProperty = DependencyProperty.Register(nameof(UseAzureIotHubDirectMethodData), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty UseAzureEventHubMessageDataProperty = DependencyProperty.Register(nameof(UseAzureEventHubMessageData), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty UseOpcUAMessageDataProperty = DependencyProperty.Register(nameof(UseOpcUAMessageData), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty UseMailMessageDataProperty = DependencyProperty.Register(nameof(UseMailMessageData), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(false));

        /// <summary>
        /// When true, the clear button is collapsed at template time and UpdateEnabledState leaves
        /// CodeEditButton's enabled state alone.
        /// </summary>
        public static readonly DependencyProperty HideBinButtonProperty = DependencyProperty.Register(nameof(HideBinButton), typeof(bool),
            typeof(CodeTextBox), new PropertyMetadata(false));

        /// <summary>
        /// When true, OnTextChanged never applies a new value at once but keeps it in _text even
        /// after the template is applied. The next UpdateVisual then shows it.
        /// </summary>
        public bool IsConditionScriptableDataSourceSelector
        {
            get => _isConditionScriptableDataSourceSelector;
            set => _isConditionScriptableDataSourceSelector =value;
        }

        #endregion Dependency Properties

        /// <summary>
        /// The template parts are null until InitializeTemplate looks them up by name.
        /// </summary>
        protected TextBox InputBox { get; set; }
        protected CheckBox CheckBox { get; set; }
        protected PasswordBox PasswordInputBox { get; set; }
        protected Button ClearButton { get; set; }
        protected Button CodeEditButton { get; set; }

        /// <summary>
        /// InitializeTemplate sets this false before wiring the handlers and bindings and true
        /// afterwards.
        /// </summary>
        public bool IsBindingSet { get; set; }

        public CodeTextBoxTypes BoxType
        {
            get => (CodeTextBoxTypes)GetValue(BoxTypeProperty);
            set => SetValue(BoxTypeProperty, value);
        }

        public string Text
        {
            // The getter has a side effect. Once it finds a value that differs from the stored
            // property it writes it back, which runs OnTextChanged and so UpdateText.
            get
            {
                // the script property is set when we have something like this as a text: "#{hostname}#"
                string text = (string)GetValue(TextProperty);

                var freshText = text;

                // While code is held, the stored script text is the value, not what the input box
                // shows (the placeholder).
                if (Script != null)
                    freshText = Script;
                else if (TemplateApplied)
                {
                    if (BoxType == CodeTextBoxTypes.TextBox)
                    {
                        freshText = InputBox.Text;
                    }
                    else if (BoxType == CodeTextBoxTypes.PasswordBox)
                    {
                        freshText = PasswordInputBox.Password;
                    }
                    else
                        freshText = _checkBoxBindingText ?? (CheckBox.IsChecked ?? false ? "True" : "False");

                }

                // A null fresh value is returned but never stored, so the property keeps its old
                // text.
                if (freshText != null && !freshText.Equals(text))
                    SetValue(TextProperty, freshText);

                return freshText;
            }
            set => SetValue(TextProperty, value);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CodeTextBox)d).OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Value waiting for UpdateVisual, set when a change arrives before the template is applied
        /// or while IsConditionScriptableDataSourceSelector is true.
        /// </summary>
        private string _text;
        /// <summary>
        /// Text of a binding expression that drives the checkbox. While it is set, Text returns it
        /// instead of the checked state, and every path that clears the checkbox binding resets it.
        /// </summary>
        private string _checkBoxBindingText;
        private bool _isConditionScriptableDataSourceSelector;

        /// <summary>
        /// Applies the value to the parts at once only after the template exists and the selector
        /// mode is off; otherwise it keeps it for UpdateVisual.
        /// </summary>
        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            if (TemplateApplied && !IsConditionScriptableDataSourceSelector)
                UpdateText(newValue);
            else
                _text = newValue;
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CodeTextBox)d).OnIsEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied there are no parts to update; InitializeTemplate calls
        /// UpdateEnabledState itself.
        /// </summary>
        protected virtual void OnIsEnabledChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
                UpdateEnabledState();
        }

        public bool PassThisArgument
        {
            get => (bool)GetValue(PassThisArgumentProperty);
            set => SetValue(PassThisArgumentProperty, value);
        }

        public object ThisArgument
        {
            get => GetValue(ThisArgumentProperty);
            set => SetValue(ThisArgumentProperty, value);
        }

        public string ReturnType
        {
            get
            {
                return (string)GetValue(ReturnTypeProperty);
            }
            set => SetValue(ReturnTypeProperty, value);
        }

        public bool UsePackageData
        {
            get => (bool)GetValue(UsePackageDataProperty);
            set => SetValue(UsePackageDataProperty, value);
        }

        public bool UseMqttMessageData
        {
            get => (bool)GetValue(UseMqttMessageDataProperty);
            set => SetValue(UseMqttMessageDataProperty, value);
        }

        public bool UseAzureIotHubMessageData
        {
            get => (bool)GetValue(UseAzureIotHubMessageDataProperty);
            set => SetValue(UseAzureIotHubMessageDataProperty, value);
        }

        public bool UseAzureIotHubDirectMethodData
        {
            get => (bool)GetValue(UseAzureIotHubDirectMethodDataProperty);
            set => SetValue(UseAzureIotHubDirectMethodDataProperty, value);
        }

        public bool UseAzureEventHubMessageData
        {
            get => (bool)GetValue(UseAzureEventHubMessageDataProperty);
            set => SetValue(UseAzureEventHubMessageDataProperty, value);
        }

        public bool UseOpcUAMessageData
        {
            get => (bool)GetValue(UseOpcUAMessageDataProperty);
            set => SetValue(UseOpcUAMessageDataProperty, value);
        }

        public bool UseMailMessageData
        {
            get => (bool)GetValue(UseMailMessageDataProperty);
            set => SetValue(UseMailMessageDataProperty, value);
        }

        /// <summary>
        /// Returns -1 before the template supplies an input box, and a set at that point is
        /// dropped.
        /// </summary>
        public int SelectionStart
        {
            get => InputBox?.SelectionStart ?? -1;
            set
            {
                if (InputBox != null)
                    InputBox.SelectionStart = value;
            }
        }
        public bool HideBinButton
        {
            get => (bool)this.GetValue(CodeTextBox.HideBinButtonProperty);
            set => this.SetValue(CodeTextBox.HideBinButtonProperty, value);
        }

        /// <summary>
        /// When set, this is the script the edit dialog opens. It is replaced by the dialog's
        /// SimpleScriptInfo when an edited script is accepted.
        /// </summary>
        public SimpleScriptInfo SimpleScript { get; set; }
        public string hideBinButton;
        /// <summary>
        /// Holds the full code text while the value is code. When it is non-null it takes
        /// precedence in the Text getter, and UpdateText and a clear reset it.
        /// </summary>
        protected string Script { get; set; }
        private string _defaultScriptSnippet;

        /// <summary>
        /// Seeds the edit dialog when no SimpleScript is set and the current text holds no code. If
        /// the user accepts it unchanged, the dialog counts as cancelled.
        /// </summary>
        public string DefaultScriptSnippet
        {
            get => _defaultScriptSnippet; set => _defaultScriptSnippet = value;
        }

        static CodeTextBox()
        {
            // Makes the control look up its default style under its own type, where the template
            // with the named parts is expected.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CodeTextBox), new FrameworkPropertyMetadata(typeof(CodeTextBox)));
        }

        /// <summary>
        /// Looks up the parts, applies the initial visibility and enabled state, then wires the
        /// handlers and bindings for the chosen BoxType. The value itself is shown later by
        /// UpdateVisual.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // save template controls
            InputBox = GetTemplateChild("InputBox") as TextBox;
            if (InputBox != null) InputBox.TextWrapping = TextWrapping;
            PasswordInputBox = GetTemplateChild("PasswordInputBox") as PasswordBox;
            CheckBox = GetTemplateChild("CheckBox") as CheckBox;
            ClearButton = GetTemplateChild("ClearButton") as Button;
            CodeEditButton = GetTemplateChild("CodeEditButton") as Button;

            // Gives each part an automation id derived from the control's own, for example "Foo"
            // gives "Foo_Input", "Foo_Password" and so on; nothing is set when the control has
            // none.
            var automationId = AutomationProperties.GetAutomationId(this);

            if (!string.IsNullOrEmpty(automationId))
            {
                if (InputBox != null)
                    AutomationProperties.SetAutomationId(InputBox, automationId + "_Input");
                if (PasswordInputBox != null)
                    AutomationProperties.SetAutomationId(PasswordInputBox, automationId + "_Password");
                if (CheckBox != null)
                    AutomationProperties.SetAutomationId(CheckBox, automationId + "_CheckBox");
                if (ClearButton != null)
                    AutomationProperties.SetAutomationId(ClearButton, automationId + "_Clear");
                if (CodeEditButton != null)
                    AutomationProperties.SetAutomationId(CodeEditButton, automationId + "_CodeEdit");
            }

            if (ClearButton != null)
            {
                ClearButton.Visibility = !this.HideBinButton ? Visibility.Visible : Visibility.Collapsed;
            }

            // A checkbox box starts with IsEnabled false, which disables the input box and the
            // clear button in UpdateEnabledState. The checkbox itself is switched on just below.
            if (BoxType == CodeTextBoxTypes.CheckBox)
            {
                IsEnabled = false;
                ShowCheckBox();
            }
            else if (BoxType == CodeTextBoxTypes.PasswordBox)
            {
                ShowPasswordBox();
            }

            CheckBox.IsEnabled = true;

            UpdateEnabledState();
            IsBindingSet = false;

            // set bindings
            if (BoxType == CodeTextBoxTypes.TextBox)
            {
                InputBox.TextChanged += OnInputBoxTextChanged;
                InputBox.LostFocus += OnInputBoxLostFocus;
                InputBox.SetBinding(TextBox.TextProperty,
                    new Binding() { Path = new PropertyPath(nameof(Text)), Mode = BindingMode.Default, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Source = this });
            }
            else if (BoxType == CodeTextBoxTypes.CheckBox)
            {
                CheckBox.Checked += OnCheckBoxChecked;
                CheckBox.Unchecked += OnCheckBoxUnchecked;
            }
            else if (BoxType == CodeTextBoxTypes.PasswordBox)
            {
                PasswordInputBox.PasswordChanged += OnPasswordInputBoxPasswordChanged;
                PasswordInputBox.LostFocus += OnPasswordInputBoxLostFocus;
                PasswordInputBox.SetBinding(PasswordBox.PasswordCharProperty,
                                new Binding() { Path = new PropertyPath(nameof(Text)), Mode = BindingMode.Default, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Source = this });
            }
            IsBindingSet = true;

            // add event handler
            ClearButton.Click += OnClearButtonClick;
            CodeEditButton.Click += OnCodeEditButtonClick;
        }

        /// <summary>
        /// Reading Text here can write the property back as the getter does. The clear button is
        /// enabled only for a non-empty value, so "" leaves it disabled.
        /// </summary>
        private void UpdateEnabledState()
        {
            InputBox.IsEnabled = IsEnabled;
            ClearButton.IsEnabled = IsEnabled && Text.Length > 0;
            if (!this.HideBinButton)
                CodeEditButton.IsEnabled = IsEnabled;
        }

        /// <summary>
        /// Shows the pending value if one was parked, else the current Text, then drops the pending
        /// value so it is applied only once.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateText(_text ?? Text);

            _text = null;
        }

        /// <summary>
        /// Routes a value to one of three cases: code is stored in Script with the placeholder
        /// shown; a text equal to the placeholder changes nothing; any other text, with null
        /// treated as "", is shown as is. Any exception is reported in a message box instead of
        /// being thrown.
        /// </summary>
        protected void UpdateText(string text)
        {
            try
            { 

            if (ScriptHelper.ContainsCode(text))
            {
                Script = text;

                // The checkbox or password box gives way to the disabled text box, which shows the
                // placeholder.
                if (BoxType == CodeTextBoxTypes.CheckBox)
                    HideCheckBox();
                else if (BoxType == CodeTextBoxTypes.PasswordBox)
                    HidePasswordBox();

                this.InputBox.Text = (Placeholder ?? "...");
                PasswordInputBox.Password = (Placeholder ?? "...");

                InputBox.IsEnabled = false;
            }
            else if (text == null || !text.Equals(Placeholder, StringComparison.InvariantCulture))
            {
                Script = null;
                text = text ?? string.Empty;

                // For a checkbox, "true" or "FALSE" in any case sets the state and returns before
                // the text boxes are touched. A binding to a boolean element keeps the input box
                // visible. Any other text shows the checkbox unchecked.
                if (BoxType == CodeTextBoxTypes.CheckBox)
                {
                    if (text.Equals("True", StringComparison.OrdinalIgnoreCase))
                    {
                        CheckBox.IsChecked = true;
                        return;
                    }
                    else if (text.Equals("False", StringComparison.OrdinalIgnoreCase))
                    {
                        CheckBox.IsChecked = false;
                        return;
                    }
                    else
                    {
                        // Only a binding whose source is a BooleanElementInfo, or an
                        // ObjectElementInfo whose property named by the binding path is one,
                        // drives the checkbox; other bindings fall to the unchecked case.
                        Binding binding = BindingHelper.GetBinding(text);
                        if (binding?.Source != null
                            && (binding.Source is BooleanElementInfo || (binding.Source as ObjectElementInfo)?.Properties[binding.Path.Path] is BooleanElementInfo))
                        {
                            HideCheckBox();
                            _checkBoxBindingText = default;

                            // An earlier binding is removed before the new one is set, so at most
                            // one binding drives IsChecked.
                            if (BindingOperations.IsDataBound(CheckBox, ToggleButton.IsCheckedProperty))
                                BindingOperations.ClearBinding(CheckBox, ToggleButton.IsCheckedProperty);

                            _checkBoxBindingText = text;
                            CheckBox.SetBinding(ToggleButton.IsCheckedProperty, binding);
                        }
                        else
                        {
                            ShowCheckBox();
                            CheckBox.IsChecked = false;
                            return;
                        }
                    }
                }

                // Both boxes are kept in step whatever the BoxType. The comparisons avoid
                // rewriting an equal value, which would otherwise raise the boxes' change events
                // and echo through the binding again.
                if (PasswordInputBox.Password != text)
                    PasswordInputBox.Password = text;
                if (InputBox.Text != text)
                    InputBox.Text = text;

                InputBox.IsEnabled = IsEnabled;

                // An empty value disables the clear button; a non-empty one leaves its state to
                // the change handlers.
                if (text.Length == 0)
                    ClearButton.IsEnabled = false;
            }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }

        /// <summary>
        /// When focus lands on the control itself and no checkbox is showing, it is passed on to
        /// the input box.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if (TemplateApplied && !e.Handled && CheckBox.Visibility != Visibility.Visible)
            {
                InputBox.Focus();
            }
        }

        /// <summary>
        /// Changes made while disabled, such as the placeholder written for code, raise nothing.
        /// Reading Text here also stores the typed value in the property.
        /// </summary>
        private void OnInputBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsEnabled)
            {
                ClearButton.IsEnabled = Text.Length > 0;
                RaiseEvent(new TextChangedEventArgs(TextChangedEvent, e.UndoAction, e.Changes));
            }
        }

        private void OnInputBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (IsEnabled)
                RaiseEvent(new RoutedEventArgs(InputChangedEvent));
        }

        /// <summary>
        /// A password change reports no change details, only that the value changed.
        /// </summary>
        private void OnPasswordInputBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (IsEnabled)
            {
                ClearButton.IsEnabled = Text.Length > 0;
                RaiseEvent(new TextChangedEventArgs(TextChangedEvent, System.Windows.Controls.UndoAction.None, new List<TextChange>()));
            }
        }

        private void OnPasswordInputBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (IsEnabled)
                RaiseEvent(new RoutedEventArgs(InputChangedEvent));
        }

        /// <summary>
        /// Toggling is both an edit and a commit, so both events are raised at once.
        /// </summary>
        private void OnCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new TextChangedEventArgs(TextChangedEvent, System.Windows.Controls.UndoAction.None, new List<TextChange>()));
            RaiseEvent(new RoutedEventArgs(InputChangedEvent));
        }

        private void OnCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new TextChangedEventArgs(TextChangedEvent, System.Windows.Controls.UndoAction.None, new List<TextChange>()));
            RaiseEvent(new RoutedEventArgs(InputChangedEvent));
        }

        /// <summary>
        /// Drops any script and checkbox binding, then resets the value for the BoxType: "False"
        /// with the checkbox shown, or the empty string with focus in the password or text box.
        /// Both events follow.
        /// </summary>
        private void OnClearButtonClick(object sender, RoutedEventArgs e)
        {
            Script = null;

            _checkBoxBindingText = default;
            if (BindingOperations.IsDataBound(CheckBox, ToggleButton.IsCheckedProperty))
                BindingOperations.ClearBinding(CheckBox, ToggleButton.IsCheckedProperty);

            if (BoxType == CodeTextBoxTypes.CheckBox)
            {
                Text = "False";
                ShowCheckBox();
            }
            else if (BoxType == CodeTextBoxTypes.PasswordBox)
            {
                Text = string.Empty;
                PasswordInputBox.Focus();
                ShowPasswordBox();
            }
            else
            {
                Text = string.Empty;
                InputBox.Focus();
            }

            RaiseEvent(new TextChangedEventArgs(TextChangedEvent, System.Windows.Controls.UndoAction.None, new List<TextChange>()));
            RaiseEvent(new RoutedEventArgs(InputChangedEvent));
        }

        /// <summary>
        /// Collects the script to edit, opens the dialog over the main window, and on an accepted,
        /// non-empty script stores it as the value wrapped in "#{" and "}#".
        /// </summary>
        private void OnCodeEditButtonClick(object sender, RoutedEventArgs e)
        {
            string scriptContent = string.Empty;
            // The text is normalised only when it holds code; otherwise the editor starts from the
            // default snippet unless SimpleScript is set.
            if (ScriptHelper.ContainsCode(Text))
                scriptContent = ScriptHelper.NormalizeCode(Text);

            Type returnType = null;
            if (ReturnType != null)
                returnType = Type.GetType(ReturnType);

            if (ThisArgument != null)
            {
                if (ThisArgument is ControlInfo)
                {
                    var control = ThisArgument as ControlInfo;
                    var arguments = control.CreateMockObjects();

                    var item = arguments?.FirstOrDefault();
                }
            }

            // Stays None when none of the flags checked here is set.
            LuaSnippetsAdditionalDataTypes additionalDataType = LuaSnippetsAdditionalDataTypes.None;
            if (UseAzureIotHubMessageData)
                additionalDataType = LuaSnippetsAdditionalDataTypes.AzureIotHubMessage;
            else if (UseAzureIotHubDirectMethodData)
                additionalDataType = LuaSnippetsAdditionalDataTypes.AzureIotHubDirect;
            else if (UseAzureEventHubMessageData)
                additionalDataType = LuaSnippetsAdditionalDataTypes.AzureEventHubMessage;
            else if (UseMailMessageData)
                additionalDataType = LuaSnippetsAdditionalDataTypes.Mail;
            else if (UseOpcUAMessageData)
                additionalDataType = LuaSnippetsAdditionalDataTypes.OpcUa;

            SimpleScriptInfo scriptInfo = null;
            if (SimpleScript != null)
            {
                scriptInfo = SimpleScript;
            }

            // Records that the dialog was seeded with the default snippet, so an unchanged snippet
            // can be treated as no edit.
            bool isDefaultScript = false;
            if (scriptInfo == null)
            {
                if (scriptContent.IsNotNullOrWhiteSpace())
                {
                    scriptInfo = new SimpleScriptInfo(scriptContent);
                }
                else
                {
                    isDefaultScript = true;
                    scriptInfo = new SimpleScriptInfo(_defaultScriptSnippet);
                }
            }

            var codeEditDialog = new EditScriptDataDialog(scriptInfo, additionalDataType)
            {
                Owner = MainWindow.Current,
            };

            if (codeEditDialog.ShowDialog() == true)
            {
                // A cancelled dialog or an empty script skips to the end, which only moves focus
                // back to the input box.
                if (!codeEditDialog.ScriptEditorControl.Script.Script.IsNullOrEmpty())
                {
                    // Wenn kein default script wurde erwartet und der default script wurde nicht verändert, dann gilt so als ob der Editor einfach geöffnet und wieder geschlossen wurde ohne Änderung.
                    if (isDefaultScript && string.Equals(codeEditDialog.ScriptEditorControl.Script?.Script, _defaultScriptSnippet, StringComparison.InvariantCultureIgnoreCase))
                    {
                        InputBox.Focus();
                        return;
                    }

                    // Keeps the dialog's script object so that the next edit opens the same
                    // SimpleScriptInfo.
                    if (codeEditDialog.ScriptEditorControl.Script is SimpleScriptInfo simpleScript && !ReferenceEquals(SimpleScript, simpleScript))
                        SimpleScript = simpleScript;

                    // For example, a script "return 1" is stored as "#{return 1}#". Setting Text
                    // runs OnTextChanged and, with the template applied, UpdateText.
                    var text = "#{" + codeEditDialog.ScriptEditorControl.Script.Script + "}#";
                    Text = text;

                    // A script replaces any checkbox binding, so the binding text and the binding
                    // are cleared before the part is swapped.
                    _checkBoxBindingText = default;
                    if (BindingOperations.IsDataBound(CheckBox, ToggleButton.IsCheckedProperty))
                        BindingOperations.ClearBinding(CheckBox, ToggleButton.IsCheckedProperty);

                    if (BoxType == CodeTextBoxTypes.CheckBox)
                        HideCheckBox();
                    else if (BoxType == CodeTextBoxTypes.PasswordBox)
                        HidePasswordBox();

                    RaiseEvent(new TextChangedEventArgs(TextChangedEvent, System.Windows.Controls.UndoAction.None, new List<TextChange>()));
                    RaiseEvent(new RoutedEventArgs(InputChangedEvent));
                    return;
                }
            }

            InputBox.Focus();
        }

        /// <summary>
        /// Shows only the password box, with the clear button visible.
        /// </summary>
        private void ShowPasswordBox()
        {
            InputBox.Visibility = Visibility.Collapsed;
            CheckBox.Visibility = Visibility.Collapsed;
            PasswordInputBox.Visibility = Visibility.Visible;
            ClearButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Swaps back to the text box, with the clear button visible.
        /// </summary>
        private void HidePasswordBox()
        {
            InputBox.Visibility = Visibility.Visible;
            CheckBox.Visibility = Visibility.Collapsed;
            PasswordInputBox.Visibility = Visibility.Collapsed;
            ClearButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The checkbox replaces both boxes, and the clear button is collapsed while it shows.
        /// </summary>
        private void ShowCheckBox()
        {
            InputBox.Visibility = Visibility.Collapsed;
            PasswordInputBox.Visibility = Visibility.Collapsed;
            CheckBox.Visibility = Visibility.Visible;
            ClearButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the text box and clear button and collapses the checkbox. The password box is left
        /// as it was, so a password box kept collapsed stays hidden.
        /// </summary>
        private void HideCheckBox()
        {
            InputBox.Visibility = Visibility.Visible;
            CheckBox.Visibility = Visibility.Collapsed;
            ClearButton.Visibility = Visibility.Visible;
        }
    }
}
