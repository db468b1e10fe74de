/*
 * Shows the property editor for whatever is selected in a designer. Setting SelectedElement, or
 * CurrentInfoObject directly, runs UpdateProperties. That method picks the owning Designer,
 * refreshes the multiple-selection flags, then wraps a suitable editor in a
 * PbControlSingularEditor or PbControlMultipleEditor and places it in the template's
 * ContentPresenter. The editor type comes from a PbControlEditorAttribute on the info object's
 * class; without a usable one, an EmptyInfoEditor is shown. TypeName holds the caption from a
 * localized resource, a display name or a fixed multiple-selection text. The flag properties raise
 * PropertyChanged for bindings.
 */
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public class PbControlEditor : TemplateControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigned in InitializeTemplate and dereferenced without a check in UpdateProperties, so
        /// the template must be applied before an info object is set.
        /// </summary>
        private ContentPresenter _contentPresenter = null!;
        private string? _typeName;
        private object? _currentInfoObject;
        private bool _isBeingDragged;
        private bool _isMultipleSelection;
        private bool _isMultipleSelectionSameType;
        private bool _isMultipleSelectionEnough;

        /// <summary>
        /// Registered as attached and inheriting, so elements inside the editor can read the drag
        /// state that IsBeingDragged sets on this control.
        /// </summary>
        public static readonly DependencyProperty IsEditorDraggingProperty = DependencyProperty.RegisterAttached(
            "IsEditorDragging", typeof(bool), typeof(PbControlEditor),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty SelectedElementProperty = DependencyProperty.Register(
            nameof(SelectedElement), typeof(object), typeof(PbControlEditor),
            new PropertyMetadata(null, OnSelectedElementChanged));

        private Designer CurrentDesigner { get; set; } = null!;

        public string? TypeName
        {
            get => _typeName;
            set
            {
                _typeName = value;
                OnPropertyChanged(nameof(TypeName));
            }
        }

        /// <summary>
        /// Each assignment, even of the same object, rebuilds the hosted editor before notifying
        /// bindings.
        /// </summary>
        public Object? CurrentInfoObject
        {
            get => _currentInfoObject;
            set
            {
                _currentInfoObject = value;
                UpdateProperties(value);

                OnPropertyChanged(nameof(CurrentInfoObject));
            }
        }

        public static void SetIsEditorDragging(DependencyObject element, bool value)
        {
            element.SetValue(IsEditorDraggingProperty, value);
        }

        public static bool GetIsEditorDragging(DependencyObject element)
        {
            return (bool)element.GetValue(IsEditorDraggingProperty);
        }

        /// <summary>
        /// Also writes the inherited attached property so that descendants see the same value.
        /// </summary>
        public bool IsBeingDragged
        {
            get => _isBeingDragged;
            set
            {
                _isBeingDragged = value;
                SetIsEditorDragging(this, value);
                OnPropertyChanged(nameof(IsBeingDragged));
            }
        }

        public bool IsMultipleSelection
        {
            get => _isMultipleSelection;
            set
            {
                _isMultipleSelection = value;
                OnPropertyChanged(nameof(IsMultipleSelection));
            }
        }

        public bool IsMultipleSelectionSameType
        {
            get => _isMultipleSelectionSameType;
            set
            {
                _isMultipleSelectionSameType = value;
                OnPropertyChanged(nameof(IsMultipleSelectionSameType));
            }
        }

        public bool IsMultipleSelectionEnough
        {
            get => _isMultipleSelectionEnough;
            set
            {
                _isMultipleSelectionEnough = value;
                OnPropertyChanged(nameof(IsMultipleSelectionEnough));
            }
        }

        public object? SelectedElement
        {
            get => GetValue(SelectedElementProperty);
            set => SetValue(SelectedElementProperty, value);
        }

        private static void OnSelectedElementChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is not PbControlEditor control)
            {
                return;
            }

            control.SelectedElementChanged(e.NewValue);
        }

        /// <summary>
        /// Points the default style key at this type so its own style and template are found.
        /// </summary>
        static PbControlEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PbControlEditor),
                new FrameworkPropertyMetadata(typeof(PbControlEditor)));
        }

        /// <summary>
        /// The hosted editor's presenter is found by the template part name "ContentPresenter"; the
        /// as-cast gives null if that part is missing or of another type.
        /// </summary>
        protected override void InitializeTemplate()
        {
            this.TryRun(() => 
            {
                base.InitializeTemplate();
                _contentPresenter = GetTemplateChild("ContentPresenter") as ContentPresenter;
            });
        }

        /// <summary>
        /// For a DesignerControl, the designer is taken before CurrentInfoObject is set, so the
        /// fallback branch in SetCurrentDesigner keeps it. Data of any other type leaves the info
        /// object unchanged but still refreshes the caption, which runs after the setter and so
        /// replaces a caption set during UpdateProperties.
        /// </summary>
        private void SelectedElementChanged(object data)
        {
            if (data is DesignerControl control)
            {
                CurrentDesigner = control.GetDesigner() ?? null!;
                CurrentInfoObject = control.Model;
            }
            else if (data is IPropertyGridBrowsable selectionInfo)
            {
                CurrentInfoObject = selectionInfo;
            }
            
            SetPropertyDisplayName();
        }

        /// <summary>
        /// A localized key, when present and non-empty, takes priority; the display name is used
        /// only when no key is returned.
        /// </summary>
        private void SetPropertyDisplayName()
        {
            var infoObject = CurrentInfoObject as InfoObject;

            string? localizedKey = infoObject?.GetLocalizedResourceKey();
            string displayName = string.Empty;

            if (localizedKey is null)
            {
                displayName = infoObject?.GetDisplayName() ?? string.Empty;
            }

            TypeName = !string.IsNullOrEmpty(localizedKey)
                ? ResourcesHelper.GetValue(localizedKey)
                : displayName;
        }
        
        /// <summary>
        /// Non-multiple objects clear all three flags. For a multiple selection,
        /// IsMultipleSelectionSameType is set later in UpdateProperties, once the selected models
        /// are known.
        /// </summary>
        private void UpdateMultipleSelection(object? infoObject)
        {
            if (infoObject is not MultipleSelectionInfo)
            {
                IsMultipleSelection = false;
                IsMultipleSelectionSameType = false;
                IsMultipleSelectionEnough = false;
                return;
            }

            IsMultipleSelectionEnough = CurrentDesigner?.IsMultipleSelectionEnough() ?? false;
            IsMultipleSelection = true;
            TypeName = ResourcesHelper.GetValue("PropertyGrid_MultipleSelection");
        }

        /// <summary>
        /// Picks the designer from the info object's type; an unmatched type keeps the previous
        /// designer. Whenever the result is null, it falls back to the window that contains this
        /// editor.
        /// </summary>
        private void SetCurrentDesigner(object? infoObject)
        {
            if (infoObject is ScreenInfo)
            {
                CurrentDesigner = MainWindow.Current.Designer;
            }
            else if (infoObject is LiveTileInfo)
            {
                CurrentDesigner = EditLiveTileDialog.Current.Designer;
            }
            else if (infoObject is TemplateInfo)
            {
                CurrentDesigner = EditTemplateDialog.Current.Designer;
            }
            else if (infoObject is DesignerControl control)
            {
                CurrentDesigner = control.GetDesigner();
            }
            else if (infoObject is MultipleSelectionInfo)
            {
                CurrentDesigner = ResolveOwningDesigner();
            }
            else
            {
                CurrentDesigner = CurrentDesigner;
            }
            
            if (CurrentDesigner is null)
            {
                CurrentDesigner = ResolveOwningDesigner();
            }
        }

        /// <summary>
        /// The window hosting this editor decides the designer: a template dialog, a live tile
        /// dialog, or otherwise the main window.
        /// </summary>
        private Designer? ResolveOwningDesigner()
        {
            var window = Window.GetWindow(this);
            
            if (window is EditTemplateDialog editTemplateDialog)
            {
               return editTemplateDialog.Designer;
            }
            
            if (window is EditLiveTileDialog editLiveTileDialog)
            {
                return editLiveTileDialog.Designer;
            }
            
            return MainWindow.Current?.Designer;
        }

        /// <summary>
        /// Order matters: the designer must be set before the multiple-selection flags, because
        /// both the flags and the selected models are read from it.
        /// </summary>
        private void UpdateProperties(object? infoObject)
        {
            SetCurrentDesigner(infoObject);
            UpdateMultipleSelection(infoObject);

            object? current;

            if (infoObject is MultipleSelectionInfo selectionInfo)
            {
                // With no selected models, the method returns and the previous editor stays shown.
                var selectedModels = CurrentDesigner?.SelectedControlModels.ToArray() ?? Array.Empty<ControlInfo>();
                
                if(selectedModels.Length == 0)
                {
                    return;
                }

                // Same type means an exact runtime type match with the first model.
                var isMultipleSelectionSameType = selectedModels.All(x => x.GetType() == selectedModels.First().GetType());
                IsMultipleSelectionSameType = isMultipleSelectionSameType;

                // A dedicated multiple editor is only looked up for a same-type selection, and it
                // is read from the first model's class attributes.
                var multipleControlEditor = IsMultipleSelectionSameType ? selectedModels.FirstOrDefault()?.GetType().GetCustomAttributes(true).OfType<PbControlEditorAttribute>().FirstOrDefault() : null;

                ControlEditorBase? editor = null;

                if (multipleControlEditor?.MultipleControlEditor is not null)
                {
                    // If the attribute's type does not produce a MultipleControlEditorBase, the
                    // method returns and the content is left unchanged.
                    if (Activator.CreateInstance(multipleControlEditor.MultipleControlEditor) is not MultipleControlEditorBase instance)
                    {
                        return;
                    }

                    // Assigning the list triggers the base class rebuild of the shared edit
                    // object. Without a dedicated multiple editor, the wrapper below gets a null
                    // Editor.
                    instance.PropertiesInfoList = selectedModels.ToList<DesignPropertyInfo>();
                    editor = instance;
                }
                
                current = new PbControlMultipleEditor
                {
                    Designer = CurrentDesigner,
                    Editor = editor,
                    CurrentInfoObject = CurrentInfoObject
                };
            }
            else
            {
                // Attribute lookup includes inherited attributes of the info object's class.
                var pbAttribs = infoObject.GetType().GetCustomAttributes(true).OfType<PbControlEditorAttribute>()
                    .FirstOrDefault();

                ControlEditorBase editor;
                // A missing Editor type, or one not deriving from ControlEditorBase, falls back to
                // EmptyInfoEditor, which gets no PropertyInfo.
                if (pbAttribs?.Editor == null || !pbAttribs.Editor.InheritsOrImplements(typeof(ControlEditorBase)))
                {
                    if (Activator.CreateInstance(typeof(EmptyInfoEditor)) is not ControlEditorBase instance)
                    {
                        return;
                    }

                    editor = instance;
                }
                else
                {
                    if (Activator.CreateInstance(pbAttribs.Editor) is not ControlEditorBase instance)
                    {
                        return;
                    }

                    // The as-cast gives null when the info object is not a DesignPropertyInfo.
                    instance.PropertyInfo = infoObject as DesignPropertyInfo;
                    instance.IsHitTestVisible = true;
                    editor = instance;
                }

                current = new PbControlSingularEditor
                {
                    Designer = CurrentDesigner,
                    Editor = editor,
                    CurrentInfoObject = CurrentInfoObject
                };
            }

            (_contentPresenter.Content as PbControlSingularEditor)?.DetachInfoObject();
            // The old content is detached from its info object first only when it is a
            // PbControlSingularEditor; a previous multiple editor is replaced without that call.
            _contentPresenter.Content = current;
        }
    }
}
