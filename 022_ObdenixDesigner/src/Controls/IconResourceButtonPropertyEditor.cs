/*
 * Edits a ResourceInfo property. It opens SelectResourceDialog for a resource type fixed at
 * construction and stores a confirmed, non-null selection in Value. While the control is loaded it
 * listens to PropertyChanged on a bound InfoObject, and it removes that handler on Unloaded.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Designer.Controls;

internal partial class IconResourceButtonPropertyEditor : PropertyEditor<ResourceInfo>
{
    /// <summary>
    /// Resource type passed to the dialog. Unknown is never stored here because the constructor
    /// maps it to Image.
    /// </summary>
    private readonly ResourceInfoTypes _type;
    private readonly bool _allowWebContent;

    public bool ReadOnly { get; set; }

    /// <summary>
    /// Defaults to image resources with web content allowed.
    /// </summary>
    public IconResourceButtonPropertyEditor()
        : this(ResourceInfoTypes.Image, true)
    {

    }

    protected IconResourceButtonPropertyEditor(ResourceInfoTypes type, bool allowWebContent)
    {
        InitializeComponent();

        _allowWebContent = allowWebContent;
        if (type == ResourceInfoTypes.Unknown)
        {
            type = ResourceInfoTypes.Image;
        }
        _type = type;


        // Loaded and Unloaded pair the PropertyChanged subscription, so the bound InfoObject stops
        // calling into this editor once it leaves the visual tree.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var infoObject = BoundedObject as InfoObject;
        if (Value != null && infoObject != null)
        {
            // Applies only when Value is set and the bound object is an InfoObject.
            using (infoObject.BeginScopeToSuppressChangeEvents())
            {
            }
        }

        if (infoObject != null)
        {
            infoObject.PropertyChanged += OnBoundedObjectPropertyChanged;
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (BoundedObject is InfoObject infoObject)
        {
            infoObject.PropertyChanged -= OnBoundedObjectPropertyChanged;
        }
    }

    private void OnBoundedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only the Resource and BackgroundImageResource property names are considered; any other
        // change is ignored.
        if (e.PropertyName == "Resource" || e.PropertyName == "BackgroundImageResource")
        {
            if (Value != null)
            {
            }
        }
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            var dlg = new SelectResourceDialog(_type) { Owner = MainWindow.Current };
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                // A confirmed dialog with no selected resource leaves Value unchanged.
                if (dlg.Resource is not null)
                {
                    Value = dlg.Resource;
                }
            }
        });
    }
}
