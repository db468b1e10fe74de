/*
 * Edits a ResourceInfo property through a text box that shows the resource's Path, with a dialog
 * to pick a resource and a button to clear it. Loading, bound-object changes to "Resource" or
 * "BackgroundImageResource", clearing and dialog selection all write the text box. Every text
 * change then replaces Value with a clone of itself, so each of those writes also swaps in a
 * cloned resource. PropertyChanged on the bound object is subscribed on Loaded and removed on
 * Unloaded.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for ResourcePropertyEditorCtb.xaml
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
internal partial class ResourcePropertyEditorCtb : PropertyEditor<ResourceInfo>
{
    private readonly ResourceInfoTypes _type;
    private readonly bool _allowWebContent;
        
    public bool ReadOnly { get; set; }
        
    public ResourcePropertyEditorCtb() : this(ResourceInfoTypes.Image, true)
    {
    }

    protected ResourcePropertyEditorCtb(ResourceInfoTypes type, bool allowWebContent)
    {
        InitializeComponent();
                
        _allowWebContent = allowWebContent;
        if (type == 0)
        {
            type = ResourceInfoTypes.Image;
        }
        _type = type;

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;

        // Any change to the text, whether typed or set by code, runs this handler.
        CodeTextBox.TextChanged += OnCodeTextBoxTextChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var boundedObject = BoundedObject as InfoObject;
        if (Value != null)
        {
            // Setting Text here also raises TextChanged, so Value is replaced by its clone during
            // loading.
            using (boundedObject.BeginScopeToSuppressChangeEvents())
            {
                CodeTextBox.Text = Value.Path ?? string.Empty;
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
        if ((e.PropertyName == "Resource" || e.PropertyName == "BackgroundImageResource") &&
            Value != null)
        {
            CodeTextBox.Text = Value.Path ?? string.Empty;
        }
    }

    private void OnCodeTextBoxTextChanged(object sender, TextChangedEventArgs e)
    {
        // Only the object is re-cloned; the typed text is not copied into it here. A null Value
        // stays null.
        Value = Value?.Clone() as ResourceInfo;
    }

    private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            // Value is cleared before the text, so the TextChanged raised by the next line clones
            // null and Value stays null.
            Value = null;
            CodeTextBox.Text = string.Empty;
        });
    }

    /// <summary>
    /// Unlike ResourcePropertyEditor, this assigns the dialog result without a null check, and the
    /// Path line tolerates a null result.
    /// </summary>
    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            var dialog = new SelectResourceDialog(_type) { Owner = MainWindow.Current };
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                Value = dialog.Resource;
                // This assignment raises TextChanged, which replaces the resource just taken from
                // the dialog with its clone.
                CodeTextBox.Text = Value?.Path ?? string.Empty;
            }
        });
    }
}
