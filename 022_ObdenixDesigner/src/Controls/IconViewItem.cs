/*
 * Shows the markup held in an IconViewInfo model's MainIcon inside a XamlViewBox and redraws it
 * when that property changes. Double-clicking opens a selection dialog on the model, then raises a
 * MainIcon change so the same change path re-renders the icon.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer.Controls;

internal class IconViewItem : DesignerControl<XamlViewBox, IconViewInfo>
{
    static IconViewItem()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IconViewItem), new FrameworkPropertyMetadata(typeof(IconViewItem)));
    }

    public IconViewItem()
        : this(new IconViewInfo())
    {
        
    }

    public IconViewItem(IconViewInfo model)
        : base(model)
    {

    }


    public override bool UseDefaultActionOnDrag => true;


    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        Mover = GetTemplateChild("Mover") as MoveThumb;
    }

    protected override void UpdateVisual()
    {
        base.UpdateVisual();
        UpdateIcon();
    }

    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);
        // Only MainIcon changes reload the icon; every other property is left to the base
        // handling.
        if (propertyName == "MainIcon")
        {
            UpdateIcon();
        }
    }

    protected void UpdateIcon()
    {
        // A blank or whitespace MainIcon keeps the XAML already shown instead of clearing it.
        if (!string.IsNullOrWhiteSpace(Model.MainIcon))
        {
            BaseControl.Xaml = Model.MainIcon;
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);
        }
    }

    public static ControlInfo CreateModel()
    {
        return new IconViewInfo();
    }

    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
        new SelectIconDialog(Model) { Owner = MainWindow.Current }.ShowDialog();
        // Raised after the modal dialog closes, whatever its result, so UpdateVisualOnModelChanged
        // reloads the icon.
        Model.RaisePropertyChanged("MainIcon");
    }
}
