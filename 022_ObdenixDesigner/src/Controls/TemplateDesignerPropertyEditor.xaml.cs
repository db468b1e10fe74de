/*
 * Backs a property editor whose value is a TemplateInfo and that applies to list views, tile views
 * and single tiles. ValueText reports whether the template has any controls, and the clear button
 * uses that text to decide whether to ask before resetting. The open button resolves the bound
 * object's data source to a list element and stores it, with the view's kind and size, in
 * ObjectContext. It then opens the template dialog, which reads them while it runs. Each button
 * handler runs its work through TryRunWithDispatcher on the owning window, and the
 * MessageException thrown for a bad data source is raised inside that wrapper.
 */
using System;
using System.Windows;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

public partial class TemplateDesignerPropertyEditor: IPropertyEditorValueTextReplacement
{
    /// <summary>
    /// Summary text for the editor, giving "n/a" when Value is not a TemplateInfo. A null or empty
    /// Controls list gives "Undefined", because a null count never compares greater than zero.
    /// </summary>
    public string ValueText
    {
        get
        {
            var valueText = "n/a";

            // Any exception from reading the template is swallowed, and the text then stays "n/a".
            try
            {
                if (Value is TemplateInfo templateInfo)
                {
                    valueText = templateInfo.Controls?.Count > 0 ? "Defined" : "Undefined";
                }
            }
            catch
            {
            }

            return valueText;
        }
    }


    public TemplateDesignerPropertyEditor()
    {
        InitializeComponent();
    }


    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The copy button is offered only for single tiles, the same type OnCopyValueButtonClick
        // checks before opening its dialog.
        if (BoundedObject is TileInfo)
        {
            this.CopyButton.Visibility = Visibility.Visible;
        }
    }


    private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this)
            .TryRunWithDispatcher(() =>
            {
                // An empty template is cleared without asking; "Defined" and also "n/a" values go
                // through the confirmation first.
                if (ValueText.Equals("Undefined", StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    if (Helpers.MessageBoxHelper.Confirm(MainWindow.Current,
                            ResourcesHelper
                                .GetValue("TemplateDesignerPropertyEditor_DoYouReallyWantToDeleteTheTemplate_")))
                    {
                        // Clearing replaces the value with a fresh empty TemplateInfo rather than
                        // null, so ValueText reads "Undefined" afterwards.
                        this.Value = new TemplateInfo();
                    }
                }
            });
    }


    private void OnCopyValueButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this)
            .TryRunWithDispatcher(() =>
            {
                if (this.BoundedObject is TileInfo tile)
                {
                    var dialog = new CopyTileTemplateDialog(tile);
                    dialog.Owner = MainWindow.Current;
                    dialog.ShowDialog();
                }
            });
    }


    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this)
            .TryRunWithDispatcher(() =>
            {
                // GetViewData throws for any bound object that is not a list view, tile view or
                // tile, which ends the handler before a binding is looked up.
                var (isTile, dataSource, sourceIndex, width, height) = GetViewData();

                var bindingData = Helpers.BindingHelper.GetBindingInfo(dataSource);

                if (bindingData.Binding == null)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_PleaseSelectAValidDataSourceFirst_"));
                }

                if (bindingData.Source is not ListElementInfo)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_PleaseSelectAValidDataSourceFirst_"));
                }

                var source = bindingData.Source as ListElementInfo;

                // For a multi-binding the list is found from the identifier carried as the
                // converter parameter. The hidden list elements are searched first, then the
                // package's element collection. A non-list element there becomes null through the
                // as-cast and is rejected below.
                if (bindingData.Binding is System.Windows.Data.MultiBinding)
                {
                    var multiBinding = bindingData.Binding as System.Windows.Data.MultiBinding;
                    var identifier = multiBinding.ConverterParameter as string;

                    source = ObdenixProject.Package.Data.GetHiddenListElement(identifier);

                    if (source == null)
                    {
                        source = ObdenixProject.Package.Data.Elements[identifier] as ListElementInfo;
                    }
                }

                if (source == null)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_PleaseSelectAValidDataSourceFirst_"));
                }

                // These are read before the new scope is opened so that the outer designer's state
                // is kept. When this editor is opened from within another template designer, the
                // flag and model become the SubDes and SubMdl entries.
                var subDesi = ObjectContext.Get<bool>(ObjectContextID.TemplateDesignerActive, false);
                var subMdl = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSModel, null);

                // The scope is disposed only when the lambda ends, after the modal dialog closes,
                // so these values are set for the dialog's whole lifetime.
                using var scope = ObjectContext.BeginScope();
                ObjectContext.Set(ObjectContextID.TemplateDesignerActive, true);
                ObjectContext.Set(ObjectContextID.TemplateDesignerAcTile, isTile);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSource, source);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSModel, this.BoundedObject);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSrcIdx, sourceIndex);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSubDes, subDesi);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSubMdl, subMdl);


                var dialog = new EditTemplateDialog(width, height, this.Value as TemplateInfo);
                dialog.Owner = MainWindow.Current;

                // Only an accepted dialog replaces Value; cancelling leaves the current template
                // untouched.
                if (dialog.ShowDialog() == true)
                {
                    this.Value = dialog.ViewModel.Template;
                }
            });
    }

    /// <summary>
    /// List and tile views report IsTile false and source index 0; only a single tile reports true
    /// and its own SourceIndex.
    /// </summary>
    private (bool IsTile, string DataSource, int SourceIndex, double Width, double Height) GetViewData()
    {
        if (this.BoundedObject is ListView2Info listView)
        {
            return (false, listView.Source, 0, listView.Width, listView.Height);
        }

        if (this.BoundedObject is TileView2Info tileView)
        {
            return (false, tileView.Source, 0, tileView.Width, tileView.Height);
        }

        if (this.BoundedObject is TileInfo tile)
        {
            return (true, tile.Source, tile.SourceIndex, tile.Width, tile.Height);
        }

        throw new MessageException(ResourcesHelper.GetValue("_General_PleaseSelectAValidDataSourceFirst_"));
    }
}
