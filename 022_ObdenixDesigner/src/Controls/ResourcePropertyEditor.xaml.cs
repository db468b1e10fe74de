/*
 * Edits a ResourceInfo property by showing a display name for the chosen resource in a text block,
 * letting the user pick a resource through a selection dialog or clear it. The constructor fixes
 * the resource type, which is used both to open the dialog and to choose which name to show. On
 * load the text is filled inside the bound object's change-suppression scope, and the editor then
 * subscribes to that object's PropertyChanged until it is unloaded. Changes to "Resource" or
 * "BackgroundImageResource" refresh the text.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for ResourcePropertyEditor.xaml
/// </summary>
internal partial class ResourcePropertyEditor : PropertyEditor<ResourceInfo>
{
    /// <summary>
    /// Passed to SelectResourceDialog and switched on in GetVisibleName to pick the displayed name.
    /// </summary>
    private readonly ResourceInfoTypes _type;
    private readonly bool _allowWebContent;
        
    public bool ReadOnly { get; set; }
        
    public ResourcePropertyEditor() : this(ResourceInfoTypes.Image, true)
    {
    }

    protected ResourcePropertyEditor(ResourceInfoTypes type, bool allowWebContent)
    {
        InitializeComponent();
                
        _allowWebContent = allowWebContent;
        // A zero value falls back to Image, so the dialog and GetVisibleName always receive a
        // named type.
        if (type == 0)
        {
            type = ResourceInfoTypes.Image;
        }
        _type = type;
        // Subscribing on Loaded and unsubscribing on Unloaded means the bound object's event stops
        // calling this editor once it leaves the tree.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var boundedObject = BoundedObject as InfoObject;
        if (Value != null)
        {
            using (boundedObject.BeginScopeToSuppressChangeEvents())
            {
                InputTextBlock.Text = GetVisibleName();
            }
        }
        if (boundedObject != null)
            boundedObject.PropertyChanged += OnBoundedObjectPropertyChanged;
    }
        
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        var boundedObject = BoundedObject as InfoObject;
        if (boundedObject != null)
            boundedObject.PropertyChanged -= OnBoundedObjectPropertyChanged;
    }

    private void OnBoundedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Other property names are ignored, and a null Value leaves the current text unchanged.
        if ((e.PropertyName == "Resource" || e.PropertyName == "BackgroundImageResource") && Value != null)
            InputTextBlock.Text = GetVisibleName() ?? String.Empty;
    }

    private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            Value = null;
            InputTextBlock.Text = String.Empty;
        });
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            var dialog = new SelectResourceDialog(_type) { Owner = MainWindow.Current };
            // Both a true dialog result and a non-null resource are needed, so cancelling or an
            // empty selection keeps the old value.
            if (dialog.ShowDialog().GetValueOrDefault() && dialog.Resource != null)
            {
                Value = dialog.Resource;
                InputTextBlock.Text = GetVisibleName() ?? String.Empty;
            }
        });
    }

    /// <summary>
    /// Image, PDF, RichText and Video show VisibleFullPathName, and any other type shows Name;
    /// Value must be non-null, which every caller checks.
    /// </summary>
    private string GetVisibleName()
    {
        switch (_type)
        {
            case ResourceInfoTypes.Image:
            case ResourceInfoTypes.PDF:
            case ResourceInfoTypes.RichText:
            case ResourceInfoTypes.Video:
                return Value.VisibleFullPathName;
            default:
                return Value.Name;
        }
    }
}
