/*
 * Editor section for a control's script name and its event options. Nine bool dependency
 * properties, all defaulting to false, are exposed for the XAML. The ControlName text box records
 * the name on focus and validates it on lost focus against the project package. It rejects invalid
 * or duplicate names, protects names still referenced by scripts, and offers to rewrite the
 * scripts on a rename. Unchecking the used-in-script box clears the name, after a confirmation
 * when scripts use it. Package work and dialogs run through OwnerWindow.TryRunWithDispatcher.
 */
using Obdenix.Designer.Core;
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    public partial class EditorLogicSection : UserControl
    {
        public static readonly DependencyProperty ShowTappedEventProperty = DependencyProperty.Register("ShowTappedEvent",
            typeof(bool),
            typeof(EditorLogicSection),
            new UIPropertyMetadata(false));

        /// <summary>
        /// The field name lacks "Event", but the registered name is ShowTileChangedEvent, which
        /// matches the CLR wrapper. XAML and bindings use the registered name.
        /// </summary>
        public static readonly DependencyProperty ShowTileChangedProperty = DependencyProperty.Register("ShowTileChangedEvent",
            typeof(bool),
            typeof(EditorLogicSection),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowTextChangedEventProperty = DependencyProperty.Register("ShowTextChangedEvent",
            typeof(bool),
            typeof(EditorLogicSection),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowSelectionChangedEventProperty = DependencyProperty.Register("ShowSelectionChangedEvent",
            typeof(bool),
            typeof(EditorLogicSection),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowToggledEventProperty = DependencyProperty.Register("ShowToggledEvent",
            typeof(bool),
            typeof(EditorLogicSection),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowCheckedEventProperty = DependencyProperty.Register("ShowCheckedEvent",
            typeof(bool),
            typeof(EditorLogicSection),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowUncheckedEventProperty = DependencyProperty.Register("ShowUncheckedEvent",
            typeof(bool),
            typeof(EditorLogicSection),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowValueChangedEventProperty = DependencyProperty.Register("ShowValueChangedEvent",
            typeof(bool),
            typeof(EditorLogicSection),
            new UIPropertyMetadata(false));

        public bool ShowTappedEvent
        {
            get { return (bool)GetValue(ShowTappedEventProperty); }
            set { SetValue(ShowTappedEventProperty, value); }
        }
        public bool ShowTileChangedEvent
        {
            get { return (bool)GetValue(ShowTileChangedProperty); }
            set { SetValue(ShowTileChangedProperty, value); }
        }

        public bool ShowTextChangedEvent
        {
            get { return (bool)GetValue(ShowTextChangedEventProperty); }
            set { SetValue(ShowTextChangedEventProperty, value); }
        }

        public bool ShowSelectionChangedEvent
        {
            get { return (bool)GetValue(ShowSelectionChangedEventProperty); }
            set { SetValue(ShowSelectionChangedEventProperty, value); }
        }

        public bool ShowToggledEvent
        {
            get { return (bool)GetValue(ShowToggledEventProperty); }
            set { SetValue(ShowToggledEventProperty, value); }
        }

        public bool ShowCheckedEvent
        {
            get { return (bool)GetValue(ShowCheckedEventProperty); }
            set { SetValue(ShowCheckedEventProperty, value); }
        }

        public bool ShowUncheckedEvent
        {
            get { return (bool)GetValue(ShowUncheckedEventProperty); }
            set { SetValue(ShowUncheckedEventProperty, value); }
        }

        public bool ShowValueChangedEvent
        {
            get { return (bool)GetValue(ShowValueChangedEventProperty); }
            set { SetValue(ShowValueChangedEventProperty, value); }
        }

        public static readonly DependencyProperty ShowAppointmentTappedEventProperty = DependencyProperty.Register("ShowAppointmentTappedEvent",
            typeof(bool),
            typeof(EditorLogicSection),
            new UIPropertyMetadata(false));

        public bool ShowAppointmentTappedEvent
        {
            get { return (bool)GetValue(ShowAppointmentTappedEventProperty); }
            set { SetValue(ShowAppointmentTappedEventProperty, value); }
        }

        public EditorLogicSection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Window.GetWindow returns null when the section is not inside a window, and
        /// MainWindow.Current is used in that case.
        /// </summary>
        private Window OwnerWindow => Window.GetWindow(this) ?? MainWindow.Current;

        /// <summary>
        /// An edit-template dialog or live-tile dialog supplies its own designer. Any other window
        /// falls back to the main window's designer, and the result is null when there is no main
        /// window.
        /// </summary>
        private Designer OwnerDesigner
        {
            get
            {
                Window ownerWindow = OwnerWindow;
                EditTemplateDialog editTemplateDialog = ownerWindow as EditTemplateDialog;
                if (editTemplateDialog == null)
                {
                    EditLiveTileDialog editLiveTileDialog = ownerWindow as EditLiveTileDialog;
                    if (editLiveTileDialog == null)
                    {
                        MainWindow current = MainWindow.Current;
                        return current != null ? current.Designer : null;
                    }
                    return editLiveTileDialog.Designer;
                }
                return editTemplateDialog.Designer;
            }
        }

        private void OnIsUsedInScriptUnchecked(object sender, RoutedEventArgs e)
        {
            // Only acts while the section is visible. An uncheck on a hidden section leaves the
            // name untouched.
            if (!IsVisible)
            {
                return;
            }

            // Queued at Input priority, so the check and any prompt run after the current event
            // handling returns.
            Dispatcher.BeginInvoke(new Action(delegate
            {
                OwnerWindow.TryRunWithDispatcher(delegate
                {
                    bool clearName = false;
                    // If scripts still reference the name, the user must confirm. Declining
                    // re-checks the box that raised the event.
                    if (ObdenixProject.Package.ContainsControlUsedInScriptFileNames(ControlName.Text))
                    {
                        if (MessageBoxHelper.Confirm(OwnerWindow, ResourcesHelper.GetValue("EditorLogicSection_ControlName_0_IsStillInUse_DoYouReallyWantToDeleteControlName", ControlName.Text)))
                        {
                            clearName = true;
                        }
                        else
                        {
                            (sender as CheckBox).IsChecked = true;
                        }
                    }
                    else
                    {
                        // Names that no script references are cleared without asking.
                        clearName = true;
                    }

                    if (clearName)
                    {
                        // Clears both the text box and the bound ControlInfo.Name. The model is
                        // written only when it actually holds a name.
                        ControlName.Text = string.Empty;
                        ControlInfo controlInfo = DataContext as ControlInfo;
                        if (controlInfo != null && controlInfo.Name.IsNotNullOrEmpty())
                        {
                            controlInfo.Name = string.Empty;
                        }
                    }
                });
            }), System.Windows.Threading.DispatcherPriority.Input);
        }
        /// <summary>
        /// Holds the name as it was when the box gained focus. It becomes the new accepted name
        /// after a successful change, and every rejected edit restores it.
        /// </summary>
        private string _oldControlName;
        private void OnControlNameGotFocus(object sender, RoutedEventArgs e)
        {
            _oldControlName = ControlName.Text;
        }

        private void OnControlNameLostFocus(object sender, RoutedEventArgs e)
        {
            // Skips validation while the main window is closing, so no error dialogs appear during
            // shutdown.
            if (MainWindow.Current.IsClosing)
            {
                return;
            }
            UpdateControlName();
        }

        private void OnControlNameKeyUp(object sender, KeyEventArgs e)
        {
            // Enter commits the edit by moving focus to the designer, which raises LostFocus and
            // so runs UpdateControlName.
            if (e.Key == Key.Return)
            {
                OwnerDesigner?.Focus();
            }
        }

        private void UpdateControlName()
        {
            OwnerWindow.TryRunWithDispatcher(delegate
            {
                PackageInfo package = ObdenixProject.Package;
                string text = ControlName.Text;
                // An empty name is accepted unless scripts still reference the previous name. In
                // that case an error is shown and the previous name is restored.
                if (text.Length == 0)
                {
                    if (_oldControlName.IsNotNullOrEmpty() && package.ContainsControlUsedInScriptFileNames(_oldControlName))
                    {
                        MessageBoxHelper.ShowError(OwnerWindow, ResourcesHelper.GetValue("EditorLogicSection_ControlName_0_IsStillInUse", _oldControlName));
                        ControlName.Text = _oldControlName;
                    }
                    
                }
                else if (!text.IsValidName())
                {
                    // A name that fails IsValidName is rejected, and the focus-time name is put
                    // back.
                    MessageBoxHelper.ShowError(OwnerWindow, ResourcesHelper.GetValue("EditorLogicSection_ControlName_0_IsNotAValidName", text));
                    ControlName.Text = _oldControlName;
                }
                else if (!string.Equals(text, _oldControlName))
                {
                    // A real rename: uniqueness is checked within the owner designer's model, or
                    // within the main window's current screen when no designer is found.
                    var designer = OwnerDesigner;
                    var model = designer?.Model;

                    if (package.ContainsControlName(text, model ?? package.Screens[MainWindow.Current.ViewModel.CurrentScreenIndex]))
                    {
                        MessageBoxHelper.ShowError(OwnerWindow, ResourcesHelper.GetValue("EditorLogicSection_ControlName_0_IsAlreadyInUse", text));
                        ControlName.Text = _oldControlName;
                    }
                    else
                    {
                        // A first-time name has no earlier references, so it is accepted without
                        // touching scripts.
                        if (_oldControlName.IsNullOrEmpty())
                        {
                            _oldControlName = text;
                        }
                        else
                        {
                            // An old name that no script references is replaced silently. A
                            // referenced one asks whether to rewrite the scripts through
                            // UpdateControlInScripts, and refusing puts the old text back.
                            if (!package.ContainsControlUsedInScriptFileNames(_oldControlName))
                            {
                                _oldControlName = text;
                            }
                            else if (MessageBoxHelper.Confirm(OwnerWindow, ResourcesHelper.GetValue("EditorLogicSection_ControlName_Confirmation")))
                            {
                                package.UpdateControlInScripts(_oldControlName, text);
                                _oldControlName = text;
                            }
                            else
                            {
                                ControlName.Text = _oldControlName;
                            }
                        }
                    }
                }
            });
        }
    }
}
