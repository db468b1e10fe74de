using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Syncfusion.Windows.Edit;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using UserControl = System.Windows.Controls.UserControl;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for SfSyntaxScriptEditor.xaml
    /// </summary>
    internal partial class SfSyntaxScriptEditor : UserControl
    {
        /// <summary>
        /// Two-way by default so the toggle and outer bindings write back; changing it recomputes
        /// both button visibility flags.
        /// </summary>
        public static readonly DependencyProperty IsScriptProperty =
            DependencyProperty.Register("IsScript", typeof(bool), typeof(SfSyntaxScriptEditor),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsScriptChanged));

        public event EventHandler TextChanged;

        /// <summary>
        /// Code is the runnable form of the text: in script mode the raw text goes through
        /// ScriptHelper.MakeCode, otherwise it is returned unchanged.
        /// </summary>
        public string Code => IsScript ? ScriptHelper.MakeCode(Text) : Text;

        public bool IsScript
        {
            get => (bool)GetValue(IsScriptProperty);
            set => SetValue(IsScriptProperty, value);
        }

        /// <summary>
        /// The add-variable menu is hidden when there are no variables to offer or when script mode
        /// is switched on; it shows only in basic mode with at least one variable.
        /// </summary>
        private static void OnIsScriptChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (((SfSyntaxScriptEditor)d).Variables.Count == 0 || (bool)e.NewValue)
            {
                ((SfSyntaxScriptEditor)d).HideVariables = true;
            }
            else
                ((SfSyntaxScriptEditor)d).HideVariables = false;

            ((SfSyntaxScriptEditor)d).ChangeHideResolveVariables();
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(SfSyntaxScriptEditor),
                                        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        private string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Forwards to the instance handler. Setting Text inside that handler re-enters this
        /// callback, but a second pass with an unchanged value does not fire it again.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfSyntaxScriptEditor)d).OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// TextChanged is raised before normalization, so listeners see the change even if
        /// NormalizeCode then rewrites the text and the callback runs again.
        /// </summary>
        private void OnTextChanged(string oldValue, string newValue)
        {
            this.TextChanged?.Invoke(this, new EventArgs());
            // Script mode is sticky here: text containing code switches it on, but plain text
            // never switches it off. Only SetText, the toggle or the enlarge dialog can clear it.
            IsScript = IsScript || ScriptHelper.ContainsCode(newValue);
            Text = ScriptHelper.NormalizeCode(newValue);
            ChangeHideResolveVariables();
        }

        /// <summary>
        /// The resolve button is offered only in basic mode and only when the text holds at least
        /// one parameter to resolve.
        /// </summary>
        internal void ChangeHideResolveVariables()
        {
            if (IsScript || !ScriptHelper.ContainsParameter(Text))
                HideResolveVariables = true;
            else
                HideResolveVariables = false;
        }

        /// <summary>
        /// Script text is wrapped as #{...}#. For example "a+b" becomes "#{a+b}#"; basic text is
        /// returned as is.
        /// </summary>
        public string GetText()
        {
            if (IsScript)
                return $"#{{{Text}}}#";
            else
                return Text;
        }

        /// <summary>
        /// Unlike OnTextChanged, this sets the mode from the new text alone, so it can also leave
        /// script mode. IsScript is set before Text so the text handler already sees the final
        /// mode.
        /// </summary>
        public void SetText(string text)
        {
            IsScript = Helpers.ScriptHelper.ContainsCode(text);
            Text = text;
        }

        public static readonly DependencyProperty HideVariablesProperty =
            DependencyProperty.Register(nameof(HideVariables), typeof(bool), typeof(SfSyntaxScriptEditor),
                                        new FrameworkPropertyMetadata(false));

        public bool HideVariables
        {
            get => (bool)GetValue(HideVariablesProperty);
            set => SetValue(HideVariablesProperty, value);
        }

        public static readonly DependencyProperty HideResolveVariablesProperty =
            DependencyProperty.Register(nameof(HideResolveVariables), typeof(bool), typeof(SfSyntaxScriptEditor),
                                        new FrameworkPropertyMetadata(true));

        public bool HideResolveVariables
        {
            get => (bool)GetValue(HideResolveVariablesProperty);
            set => SetValue(HideResolveVariablesProperty, value);
        }

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(SfSyntaxScriptEditor),
                                        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLabelChanged));

        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (((SfSyntaxScriptEditor)d).LabelField != null)
                ((SfSyntaxScriptEditor)d).LabelField.Visibility = string.IsNullOrEmpty((string)e.NewValue) ? Visibility.Collapsed : Visibility.Visible;
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public static readonly DependencyProperty DocumentLanguageProperty = 
            DependencyProperty.Register(nameof(DocumentLanguage), typeof(string), typeof (SfSyntaxScriptEditor), 
                                        new FrameworkPropertyMetadata("SQL", OnDocumentLanguagePropertyChanged));
        
        public string DocumentLanguage
        {
            get => (string) GetValue(DocumentLanguageProperty);
            set => SetValue(DocumentLanguageProperty, value);
        }

        private static void OnDocumentLanguagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfSyntaxScriptEditor) d).OnDocumentLanguageChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Null or blank falls back to SQL. XQL is not a Languages member, so it goes through a
        /// custom language; any other name must match a Languages member exactly (Enum.Parse is
        /// case-sensitive here) or an exception is thrown.
        /// </summary>
        protected virtual void OnDocumentLanguageChanged(string oldValue, string newValue)
        {                        
            if (StringExtensions.IsNullOrWhiteSpace(newValue))
                newValue = "SQL";

            if (newValue.Equals("XQL", StringComparison.OrdinalIgnoreCase))
            {
                Editor.DocumentLanguage = Languages.Custom;
                Editor.CustomLanguage = new XqlLanguage(Editor);
            }
            else
            {
                Editor.DocumentLanguage = (Languages) Enum.Parse(typeof (Languages),newValue);
            }            
        }

        /// <summary>
        /// Registered as int with default 100, while the wrapper property below reads and writes
        /// string and converts to and from the stored int.
        /// </summary>
        public static readonly DependencyProperty MinHeightProperty =
            DependencyProperty.Register(nameof(MinHeight), typeof(int), typeof(SfSyntaxScriptEditor),
                                        new FrameworkPropertyMetadata(100));

        public string MinHeight
        {
            get => GetValue(MinHeightProperty).ToString();
            set => SetValue(MinHeightProperty, int.Parse(value));
        }

        internal List<MenuItem> Variables { get; set; }

        public static readonly DependencyProperty AutomationIdPrefixProperty =
            DependencyProperty.Register(nameof(AutomationIdPrefix), typeof(string), typeof(SfSyntaxScriptEditor),
                new PropertyMetadata(string.Empty, OnAutomationIdPrefixChanged));

        public string AutomationIdPrefix
        {
            get => (string)GetValue(AutomationIdPrefixProperty);
            set => SetValue(AutomationIdPrefixProperty, value);
        }

        /// <summary>
        /// Before Loaded the IDs come from OnInitialized; this keeps them current when the prefix
        /// changes afterwards.
        /// </summary>
        private static void OnAutomationIdPrefixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SfSyntaxScriptEditor control && control.IsLoaded)
                control.ApplyAutomationIds();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ApplyAutomationIds();
        }

        /// <summary>
        /// Prefix precedence: explicit AutomationIdPrefix, then this control's own AutomationId,
        /// then the type name. For example, with no prefix and no AutomationId the editor gets
        /// "SfSyntaxScriptEditor_Editor".
        /// </summary>
        private void ApplyAutomationIds()
        {
            string prefix = !string.IsNullOrEmpty(AutomationIdPrefix) ? AutomationIdPrefix
                : !string.IsNullOrEmpty(AutomationProperties.GetAutomationId(this)) ? AutomationProperties.GetAutomationId(this)
                : GetType().Name;
            AutomationProperties.SetAutomationId(Editor, $"{prefix}_Editor");
            AutomationProperties.SetAutomationId(AddVarButton, $"{prefix}_SplitAddVariable");
            AutomationProperties.SetAutomationId(ResolveVarsButton, $"{prefix}_BtnResolve");
            AutomationProperties.SetAutomationId(EnlargeEditorButton, $"{prefix}_BtnEnlarge");
            AutomationProperties.SetAutomationId(DefineScriptToggle, $"{prefix}_ToggleDefine");
        }

        /// <summary>
        /// IsScript is set before InitializeComponent, so its change callback reads Variables while
        /// they are still null.
        /// </summary>
        public SfSyntaxScriptEditor()
        {
            IsScript = false;
            InitializeComponent();
            Editor.EnterKeyBehavior = EnterKeyBehavior.MaintainIndent;

            // Runs in the constructor, so only the default Label is seen here; a Label set later
            // is handled by OnLabelChanged.
            if (Label.IsNullOrEmpty())
                LabelField.Visibility = Visibility.Collapsed;

            AddVarButton.Menu = new ContextMenu();
            Variables = FillVars();
            if (Variables.Count > 0 && !IsScript)
                AddVarButton.Menu.ItemsSource = Variables;
            else
                AddVarButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds one menu item per string, number or boolean data element in the current package;
        /// other element kinds are skipped. The list is built once, in the constructor.
        /// </summary>
        private List<MenuItem> FillVars()
        {
            var l = new List<MenuItem>();

            foreach (DataElementInfo data in MainWindow.Current.ViewModel.Package.Data.Elements)
                if (data is ObdenixStringElementInfo)
                {
                    var m = new MenuItem
                            {
                                Header = data.Name,
                                Icon = "pb_datasource_string"
                            };

                    m.Click += AddVariable;
                    l.Add(m);
                }
                else if (data is ObdenixNumberElementInfo)
                {
                    var m = new MenuItem
                            {
                                Header = data.Name,
                                Icon = "pb_datasource_number"
                            };

                    m.Click += AddVariable;
                    l.Add(m);
                }
                else if (data is ObdenixBooleanElementInfo)
                {
                    var m = new MenuItem
                            {
                                Header = data.Name,
                                Icon = "pb_datasource_boolean"
                            };

                    m.Click += AddVariable;
                    l.Add(m);
                }

            return l;
        }

        /// <summary>
        /// CursorIndex is used as a column within the current line, and LineNumber is 1-based,
        /// hence line - 1.
        /// </summary>
        private void AddVariable(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem item)
            {
                int position = Editor.CursorIndex;
                int line = Editor.LineNumber;
                string variable = item.Header as String;
                string lineText = Editor.Lines[line - 1].Text;
                lineText = lineText.Insert(position, $"#[{variable}]#");
                Editor.Lines[line - 1].Text = lineText;
                // Puts the caret right after the inserted token. Its length is the name plus the 4
                // characters of "#[" and "]#"; for example "Temp" at column 2 places the caret at
                // 2 + 4 + 4 = 10.
                Editor.SelectLines(line, line, position + variable.Length + 4, position + variable.Length + 4);
                Editor.Focus();
            }
        }

        private void EnlargeEditorButtonClick(object sender, RoutedEventArgs e)
        {
            if (IsScript)
            {
                var dlg = new EditScriptDataDialog(new SimpleScriptInfo(Text), null, null)
                          {
                              Owner = MainWindow.Current
                          };

                // An empty result from the script dialog is ignored, so the current text and
                // script mode stay as they are.
                if (dlg.ShowDialog() == true && !dlg.ScriptEditorControl.Script.Script.IsNullOrEmpty())
                {
                    Text = dlg.ScriptEditorControl.Script.Script;

                    if (Text.IsNullOrEmpty())
                        IsScript = false;
                    else
                        IsScript = true;
                }
            }
            else
            {
                // In basic mode the enlarged dialog edits a copy of the editor text, and the
                // result is applied only when the dialog is confirmed.
                var dlg = new SfSyntaxEditorEnlargedDialog(Editor.Text, DocumentLanguage)
                          {
                              Owner = MainWindow.Current
                          };

                if (dlg.ShowDialog() == true)
                    Text = dlg.Editor.Text;
            }
        }

        private void AddVarButtonClick(object sender, RoutedEventArgs e)
        {
            AddVarButton.Menu.IsOpen = true;
        }

        /// <summary>
        /// Shows the text with its variables resolved in a separate dialog; the editor text itself
        /// is not changed.
        /// </summary>
        private void ResolveVarsClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
                        {
                            var dlg = new SfSyntaxEditorEnlargedDialog(ScriptHelper.EvalText(Text, null, true, false, true), DocumentLanguage, true)
                                      {
                                          Owner = MainWindow.Current
                                      };
                            dlg.ShowDialog();
                        });
        }

        /// <summary>
        /// The toggle has already flipped IsScript through its binding by the time Click runs, so
        /// declining the confirmation flips it back.
        /// </summary>
        private void ValriMexToggleButton_Click(object sender, RoutedEventArgs e)
        {
            var confirmString = IsScript ? ResourcesHelper.GetValue("SfSyntaxScriptEditor_ChangeScriptConfirm") : ResourcesHelper.GetValue("SfSyntaxScriptEditor_ChangeBasicConfirm");
            if (!MessageBoxHelper.Confirm((Window)MainWindow.Current, confirmString))
                IsScript = !IsScript;
        }
    }
}
