/*
 * Shows the editor view for a single selected item together with its type label and script name,
 * and offers buttons that align the selection on the design surface. Setting CurrentInfoObject
 * derives TypeName from a localized resource key or a display name, and reads ScriptName through a
 * public Name property found by reflection. It also subscribes to the object, so later Name
 * changes update ScriptName. Only one object is observed at a time, because each new value
 * detaches the previous one first. Designer supplies the designer the alignment buttons call, and
 * Editor places the editor view and toggles the layout buttons.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public partial class PbControlSingularEditor : UserControl, INotifyPropertyChanged
    {
        public static readonly
            DependencyProperty CurrentInfoObjectProperty =
                DependencyProperty.Register("CurrentInfoObject", typeof(object), typeof(PbControlSingularEditor),
                    new PropertyMetadata(default(object), OnCurrentInfoObjectProperty));

        public object CurrentInfoObject
        {
            get { return GetValue(CurrentInfoObjectProperty); }
            set { SetValue(CurrentInfoObjectProperty, value); }
        }

        private string _scriptName;

        private string _typeName;

        /// <summary>
        /// Notifies on every assignment; OnInfoObjectPropertyChanged compares names before
        /// assigning.
        /// </summary>
        public string ScriptName
        {
            get
            {
                return _scriptName;
            }
            set
            {
                _scriptName = value;
                OnPropertyChanged(nameof(ScriptName));
            }
        }

        public string TypeName
        {
            get
            {
                return _typeName;
            }
            set
            {
                _typeName = value;
                OnPropertyChanged(nameof(TypeName));
            }
        }

        private static void OnCurrentInfoObjectProperty(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as PbControlSingularEditor)?.CurrentInfoObjectPropertyChanged(e.NewValue);
        }

        private void CurrentInfoObjectPropertyChanged(object infoObject)
        {
            // Drop the old subscription before anything else, so a replaced object cannot push its
            // Name into ScriptName.
            DetachInfoObject();

            var infoObj = infoObject as InfoObject;
            var localizedKey = infoObj?.GetLocalizedResourceKey();
            // A display name is used only when there is no resource key at all; an empty key
            // yields neither.
            var displayName = localizedKey == null ? (infoObj?.GetDisplayName() ?? string.Empty) : string.Empty;
            // Worked cases: key "K" gives the resource text for K. A null key gives
            // GetDisplayName(), or empty when that is null. Key "" gives an empty TypeName, and a
            // value that is not an InfoObject also gives empty.
            TypeName = !string.IsNullOrEmpty(localizedKey) ? ResourcesHelper.GetValue(localizedKey) : displayName;

            // Works on any object with a public Name property, not only InfoObject; without one,
            // or for a null value, ScriptName becomes null.
            ScriptName = infoObject?.GetType().GetProperty("Name")?.GetValue(infoObject)?.ToString();
            // Only objects that raise PropertyChanged are observed; others keep the name read at
            // assignment time.
            if (infoObject is INotifyPropertyChanged notify)
            {
                _observedInfoObject = notify;
                notify.PropertyChanged += OnInfoObjectPropertyChanged;
            }
        }

        /// <summary>
        /// Returns at once when nothing is observed, so repeated calls do nothing. Being internal,
        /// it can also be called from elsewhere in the assembly.
        /// </summary>
        internal void DetachInfoObject()
        {
            if (_observedInfoObject == null)
            {
                return;
            }

            _observedInfoObject.PropertyChanged -= OnInfoObjectPropertyChanged;
            _observedInfoObject = null;
        }

        private INotifyPropertyChanged _observedInfoObject;

        private void OnInfoObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored, because Name is the only value this control
            // reads from the live object.
            if (e.PropertyName != "Name")
            {
                return;
            }

            // Read again from the sender through reflection, since PropertyChangedEventArgs
            // carries only the property name, not the value.
            var newScriptName = sender?.GetType().GetProperty("Name")?.GetValue(sender)?.ToString();
            // ScriptName is refreshed whenever the name differs, including to or from null.
            if (!string.Equals(ScriptName, newScriptName))
            {
                ScriptName = newScriptName;
            }
        }

        /// <summary>
        /// Assigned only when a Designer instance arrives; other values leave it unchanged.
        /// </summary>
        private Designer CurrentDesigner { get; set; }

        #region Designer

        public static readonly DependencyProperty DesignerProperty =
            DependencyProperty.Register("Designer", typeof(object), typeof(PbControlSingularEditor),
                new PropertyMetadata(default(object), OnDesignerPropertyChanged));

        public object Designer
        {
            get { return GetValue(DesignerProperty); }
            set { SetValue(DesignerProperty, value); }
        }

        private static void OnDesignerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PbControlSingularEditor)?.DesignerPropertyChanged(e.NewValue);
        }


        private void DesignerPropertyChanged(object designerObject)
        {
            if (designerObject is Designer designer)
            {
                CurrentDesigner = designer;
            }
        }

        #endregion

        #region Editor

        public static readonly
            DependencyProperty EditorProperty =
                DependencyProperty.Register("Editor", typeof(ControlEditorBase), typeof(PbControlSingularEditor),
                    new PropertyMetadata(default(object), OnEditorPropertyChanged));

        public ControlEditorBase Editor
        {
            get { return (ControlEditorBase)GetValue(EditorProperty); }
            set { SetValue(EditorProperty, value); }
        }

        private static void OnEditorPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as PbControlSingularEditor)?.EditorPropertyChanged(e.NewValue);
        }

        private void EditorPropertyChanged(object editorObject)
        {
            // A null or non-editor value returns early, keeping the previous content and the
            // layout buttons' visibility.
            if (editorObject is not ControlEditorBase editor)
            {
                return;
            }

            SelectionContent.Content = editor;

            // The layout buttons are collapsed for screen, live tile and template editors and
            // shown for any other editor.
            LayoutControlsContainer.Visibility =
                editor is ScreenInfoEditor || editor is LiveTileInfoEditor || editor is TemplateInfoEditor
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            // Each new editor starts scrolled to the top.
            ContentScroll.ScrollToTop();
        }

        #endregion

        #region Constructor

        public PbControlSingularEditor()
        {
            InitializeComponent();
        }

        #endregion

        #region External Events

        private void ControlSingularSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            // The Tag string chooses a surface alignment on CurrentDesigner, and unlisted tags do
            // nothing. A Designer must have been assigned before a listed button is clicked.
            switch ((sender as Button)?.Tag as string)
            {
                case "AlignSurfaceTopLeft":
                    CurrentDesigner.AlignSurfaceTopLeft();
                    break;
                case "AlignSurfaceTop":
                    CurrentDesigner.AlignSurfaceTop();
                    break;
                case "AlignSurfaceTopRight":
                    CurrentDesigner.AlignSurfaceTopRight();
                    break;
                case "AlignSurfaceBottomLeft":
                    CurrentDesigner.AlignSurfaceBottomLeft();
                    break;
                case "AlignSurfaceBottom":
                    CurrentDesigner.AlignSurfaceBottom();
                    break;
                case "AlignSurfaceBottomRight":
                    CurrentDesigner.AlignSurfaceBottomRight();
                    break;
                case "AlignSurfaceLeft":
                    CurrentDesigner.AlignSurfaceLeft();
                    break;
                case "AlignSurfaceRight":
                    CurrentDesigner.AlignSurfaceRight();
                    break;
                case "AlignSurfaceBorder":
                    CurrentDesigner.AlignSurfaceBorder();
                    break;
                case "AlignSurfaceCenter":
                    CurrentDesigner.AlignSurfaceCenter();
                    break;
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises a property changed event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
