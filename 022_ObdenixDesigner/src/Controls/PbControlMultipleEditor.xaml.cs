/*
 * Shows the property editor for a multi-selection and offers buttons that align and space the
 * selected items through the current designer. Three dependency properties feed it. Designer
 * stores the designer and caches its IsMultipleSelectionEnough result. CurrentInfoObject connects
 * the shared Visibility and Fixed flags of a MultipleSelectionInfo. Editor places the editor view
 * and decides whether one group's conditional formatting can be edited. Changes from the info
 * object and from the selected group are relayed as PropertyChanged events on this control's own
 * wrapper properties, so XAML bindings on the control follow them.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public partial class PbControlMultipleEditor : UserControl, INotifyPropertyChanged
    {
        #region Designer

        /// <summary>
        /// Typed as object so any value can be bound, but DesignerPropertyChanged only takes up a
        /// Designer instance.
        /// </summary>
        public static readonly DependencyProperty DesignerProperty =
            DependencyProperty.Register("Designer", typeof(object), typeof(PbControlMultipleEditor),
                new PropertyMetadata(default(object), OnDesignerPropertyChanged));

        public object Designer
        {
            get { return GetValue(DesignerProperty); }
            set { SetValue(DesignerProperty, value); }
        }

        /// <summary>
        /// Set only from DesignerPropertyChanged. The alignment buttons and the
        /// conditional-formatting check read it, so it stays null until a Designer has been
        /// assigned.
        /// </summary>
        private Designer CurrentDesigner { get; set; }

        private static void OnDesignerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PbControlMultipleEditor)?.DesignerPropertyChanged(e.NewValue);
        }

        private void DesignerPropertyChanged(object designerObject)
        {
            // Values that are not a Designer, including null, leave the previous designer and
            // IsMultipleSelectionEnough untouched.
            if (designerObject is Designer designer)
            {
                CurrentDesigner = designer;
                // Evaluated once when the designer is assigned; nothing here recomputes it when
                // the selection changes later.
                IsMultipleSelectionEnough = designer.IsMultipleSelectionEnough();
            }
        }

        #endregion

        #region InfoObject

        public static readonly DependencyProperty CurrentInfoObjectProperty =
            DependencyProperty.Register("CurrentInfoObject", typeof(object), typeof(PbControlMultipleEditor),
                new PropertyMetadata(default(object), OnCurrentInfoObjectProperty));

        public object CurrentInfoObject
        {
            get { return GetValue(CurrentInfoObjectProperty); }
            set
            {
                SetValue(CurrentInfoObjectProperty, value);
            }
        }

        private static void OnCurrentInfoObjectProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PbControlMultipleEditor)?.CurrentInfoObjectPropertyChanged(e.NewValue);
        }

        private void CurrentInfoObjectPropertyChanged(object infoObject)
        {
            // Detach from the previous model first, so a replaced object no longer raises
            // notifications on this control.
            if (_modelObject != null)
            {
                _modelObject.PropertyChanged -= ModelObject_PropertyChanged;
            }

            // Anything other than a MultipleSelectionInfo becomes null, which makes
            // InfoObjectVisibility and InfoObjectFixed read false.
            _modelObject = infoObject as MultipleSelectionInfo;

            if (_modelObject != null)
            {
                _modelObject.PropertyChanged += ModelObject_PropertyChanged;

                // Both wrapper properties are re-announced so bindings read the new model's
                // values; this happens only when a model is attached.
                OnPropertyChanged(nameof(InfoObjectVisibility));
                OnPropertyChanged(nameof(InfoObjectFixed));
            }
        }

        /// <summary>
        /// Relays the model's own Visibility and Fixed changes under the wrapper names the XAML
        /// binds to; other property names are ignored.
        /// </summary>
        private void ModelObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Visibility")
            {
                OnPropertyChanged(nameof(InfoObjectVisibility));
            }
            else if (e.PropertyName == "Fixed")
            {
                OnPropertyChanged(nameof(InfoObjectFixed));
            }
        }

        #endregion

        #region Editor

        /// <summary>
        /// Has both a coerce callback and a change callback, and both forward to
        /// EditorPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty EditorProperty =
            DependencyProperty.Register("Editor", typeof(ControlEditorBase), typeof(PbControlMultipleEditor),
                new PropertyMetadata(null, OnEditorPropertyChanged, CoerceEditor));

        public ControlEditorBase Editor
        {
            get { return (ControlEditorBase)GetValue(EditorProperty); }
            set { SetValue(EditorProperty, value); }
        }

        /// <summary>
        /// Coercion runs on every SetValue, even when the new editor equals the current one. Each
        /// assignment therefore re-places the content, scrolls to the top and redoes the group
        /// check. When the value differs, OnEditorPropertyChanged then repeats the same work.
        /// </summary>
        private static object CoerceEditor(DependencyObject d, object baseValue)
        {
            if (d is PbControlMultipleEditor pbControlMultipleEditor)
            {
                pbControlMultipleEditor.EditorPropertyChanged(baseValue);
            }

            return baseValue;
        }

        private static void OnEditorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PbControlMultipleEditor)?.EditorPropertyChanged(e.NewValue);
        }

        private void EditorPropertyChanged(object editorObject)
        {
            // A null or non-editor value leaves the current content in place but still runs the
            // group check below.
            if (editorObject is ControlEditorBase editor)
            {
                MultipleSelectionContent.Content = editor;
                MultipleContentScroll.ScrollToTop();
            }

            //Für Controls: Info ob eine konditionelle Formatierung überhaupt möglich ist.
            bool visible = false;
            // Only a ScreenDesigner with at least one selected item can yield a group. Otherwise
            // visible stays false, the panel collapses and _selectedGroup keeps its earlier value
            // and subscription.
            if (CurrentDesigner is ScreenDesigner design && design.SelectedItems.Count > 0)
            {
                var cis = design.SelectedControlModels.ToArray();
                // The designer returns groups for the selected models, and in singleControls the
                // individual controls. The panel needs exactly one group and zero individual
                // controls, so two groups, or one group plus one control, hide it.
                ControlGroupInfo[] selGroups = design.GetSelectedGroupsAndSingleControls(cis, true, out var singleControls);
                
                if (selGroups.Length == 1 && singleControls.Length == 0)
                {
                    visible = true;

                    // Unsubscribe from the previous group before replacing it, so its changes stop
                    // reaching InfoObjectConditionalFormatting.
                    if (_selectedGroup != null)
                    {
                        _selectedGroup.PropertyChanged -= SelectedGroup_PropertyChanged;
                    }

                    _selectedGroup = selGroups[0];
                    _selectedGroup.PropertyChanged += SelectedGroup_PropertyChanged;
                    // The panel binds against the group itself, and its heading appends the group
                    // name in parentheses to the localized label.
                    GroupCfPanel.DataContext = _selectedGroup;
                    GroupCfDisplayName.Content = $"{ResourcesHelper.GetValue("_General_ConditionalFormatting")} ({_selectedGroup.Name})";
                    // Raised because the getter now reads a different group.
                    OnPropertyChanged(nameof(InfoObjectConditionalFormatting));
                }
                else
                {
                    if (_selectedGroup != null)
                    {
                        _selectedGroup.PropertyChanged -= SelectedGroup_PropertyChanged;
                    }

                    // Cleared after unsubscribing, so InfoObjectConditionalFormatting returns null
                    // while no single group is selected.
                    _selectedGroup = null;
                }            
            }

            GroupCfPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion Editor

        #region Conditional Formatting

        /// <summary>
        /// Group whose conditional formatting is edited; while it is set, this control is
        /// subscribed to its PropertyChanged.
        /// </summary>
        private ControlGroupInfo _selectedGroup;

        /// <summary>
        /// Only ConditionalFormatting changes are relayed, under the wrapper name the panel binds
        /// to.
        /// </summary>
        private void SelectedGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ControlGroupInfo.ConditionalFormatting):
                    OnPropertyChanged(nameof(InfoObjectConditionalFormatting));
                    break;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Event handler for property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private MultipleSelectionInfo _modelObject;
        private bool _isMultipleSelectionEnough;
        private string _infoObjectConditionalFormatting;

        public PbControlMultipleEditor()
        {
            InitializeComponent();
        }

        #endregion

        #region External Events

        private void ControlMultipleSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's Tag string picks the designer operation; a non-Button sender or an
            // unlisted tag does nothing. A Designer must have been assigned first, since
            // CurrentDesigner is dereferenced without a check.
            switch ((sender as Button)?.Tag as string)
            {
                case "AlignLefts":
                    CurrentDesigner.AlignLefts();
                    break;
                case "AlignCenters":
                    CurrentDesigner.AlignCenters();
                    break;
                case "AlignRights":
                    CurrentDesigner.AlignRights();
                    break;
                case "AlignTops":
                    CurrentDesigner.AlignTops();
                    break;
                case "AlignMiddles":
                    CurrentDesigner.AlignMiddles();
                    break;
                case "AlignBottoms":
                    CurrentDesigner.AlignBottoms();
                    break;
                case "MakeHSpaceEqual":
                    CurrentDesigner.MakeHSpaceEqual();
                    break;
                case "MakeVSpaceEqual":
                    CurrentDesigner.MakeVSpaceEqual();
                    break;
                case "RemoveHSpace":
                    CurrentDesigner.RemoveHSpace();
                    break;
                case "RemoveVSpace":
                    CurrentDesigner.RemoveVSpace();
                    break;
            }
        }

        #endregion

        #region Inner Communication

        /// <summary>
        /// Filled from the designer when Designer is set; the setter notifies on every assignment,
        /// even of an unchanged value.
        /// </summary>
        public bool IsMultipleSelectionEnough
        {
            get
            {
                return _isMultipleSelectionEnough;
            }
            set
            {
                _isMultipleSelectionEnough = value;
                OnPropertyChanged(nameof(IsMultipleSelectionEnough));
            }
        }

        /// <summary>
        /// Reads false without a model. The setter writes through, and notifies, only when a model
        /// is attached and the value actually differs; InfoObjectFixed follows the same rule.
        /// </summary>
        public bool InfoObjectVisibility
        {
            get
            {
                return _modelObject?.Visibility ?? false;
            }
            set
            {
                if (_modelObject != null && _modelObject.Visibility != value)
                {
                    _modelObject.Visibility = value;
                    OnPropertyChanged(nameof(InfoObjectVisibility));
                }
            }
        }

        public bool InfoObjectFixed
        {
            get
            {
                return _modelObject?.Fixed ?? false;
            }
            set
            {
                if (_modelObject != null && _modelObject.Fixed != value) 
                {
                    _modelObject.Fixed = value;
                    OnPropertyChanged(nameof(InfoObjectFixed));
                }
            }
        }

        /// <summary>
        /// Null when no group is selected; writes go to the selected group only when the text
        /// differs.
        /// </summary>
        public string InfoObjectConditionalFormatting
        {
            get
            {
                return _selectedGroup?.ConditionalFormatting;
            }
            set
            {
                if (_selectedGroup != null && _selectedGroup.ConditionalFormatting != value)
                {
                    _selectedGroup.ConditionalFormatting = value;
                    OnPropertyChanged(nameof(InfoObjectConditionalFormatting));
                }
            }
        }

        #endregion

        #region OnPropertyChanged

        /// <summary>
        /// Raises a property changed event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
