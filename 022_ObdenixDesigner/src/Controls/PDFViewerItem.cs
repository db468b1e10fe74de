/*
 * Hosts a PDF viewer inside a designer item and rebuilds it whenever the document source changes.
 * The source is either Base64 text or a package resource, and either can be bound through the
 * designer. UpdateSourceAsync builds a PdfLoadedDocument, removes the previous PdfDocumentView
 * from the template grid, and loads a fresh view. Ten seconds after a load, the view is replaced
 * by a snapshot bitmap to free it. Any later model change swaps the live viewer back in. The
 * Filename property ties the shown file to the selected resource, and a changed filename can
 * redirect rendering to another resource through _renderResource.
 */
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Windows.PdfViewer;
using System;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obdenix.Designer.Controls;

internal class PDFViewerItem : DesignerControl<PdfDocumentView, PDFViewerInfo>
{
    /// <summary>
    /// Token for the pending idle-to-bitmap delay; SwitchToBitmap cancels and replaces it on every
    /// call, so only the newest timer can complete.
    /// </summary>
    private CancellationTokenSource _cts = new CancellationTokenSource();

    /// <summary>
    /// Set when the item unloads while the viewer is still loading; OnBaseControlDocumentLoaded
    /// then unloads the document instead of applying zoom and page.
    /// </summary>
    private bool _isUnloadRegistered;
    private Grid _baseControlGrid;
    private Image _idleBitmap;
    private ShadowFrame _shadow;

    public override bool UseDefaultActionOnDrag
    {
        get
        {
            // True only for a resource-sourced viewer that has no resource chosen yet.
            return this.Model.SourceType == PdfSourceTypes.Resource && (this.Model.Resource == null);
        }
    }
    
    /// <summary>
    /// Overrides Model.Resource for rendering when a filename resolves to a different resource; it
    /// is cleared whenever the resource or source type changes.
    /// </summary>
    private ResourceInfo _renderResource;
    /// <summary>
    /// Changes here are routed to OnFilenameChanged, so a bound filename that updates at runtime
    /// can switch the rendered resource.
    /// </summary>
    public static readonly DependencyProperty FilenameProperty = DependencyProperty.Register("Filename", typeof(string), typeof(PDFViewerItem), new PropertyMetadata(null, OnFilenamePropertyChanged));
    public static readonly DependencyProperty Base64DocumentProperty = DependencyProperty.Register("Base64Document", typeof(string), typeof(PDFViewerItem), new PropertyMetadata(null));

    public string Filename
    {
        get => (string)GetValue(FilenameProperty);
        set => SetValue(FilenameProperty, value);
    }

    private static void OnFilenamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((PDFViewerItem)d).OnFilenameChanged(e.NewValue as string);
    }

    public string Base64Document
    {
        get => (string)GetValue(Base64DocumentProperty);
        set => SetValue(Base64DocumentProperty, value);
    }

    static PDFViewerItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PDFViewerItem), new FrameworkPropertyMetadata(typeof(PDFViewerItem)));
    }

    public PDFViewerItem() : this(new PDFViewerInfo())
    {
    }

    public PDFViewerItem(PDFViewerInfo model)
        : base(model)
    {
    }

    protected override void OnIsSelectedChanged(bool oldValue, bool newValue)
    {
        base.OnIsSelectedChanged(oldValue, newValue);

        // An empty filename on selection is refilled from the current resource's filename.
        if (newValue && string.IsNullOrWhiteSpace(this.Model.Filename))
            this.UpdateFilename(true);
    }

    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        // Watches unloading so the PdfDocumentView can release its document when the item leaves
        // the tree.
        this.Unloaded += this.OnUnloaded;

        this._baseControlGrid = this.GetTemplateChild("BaseControlGrid") as Grid;
        this._idleBitmap = this.GetTemplateChild("IdleBitmap") as Image;
        this._shadow = this.GetTemplateChild("ShadowFrame") as ShadowFrame;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // A loaded document is released at once; a viewer still loading cannot be unloaded
            // yet, so the request is deferred through _isUnloadRegistered.
            if (this.BaseControl != null && this.BaseControl.LoadedDocument != null && this.BaseControl.IsLoaded)
            {
                this.BaseControl.Unload(cascade: true);
                this._baseControlGrid.Children.Remove((UIElement)this.BaseControl);
            }
            else if (this.BaseControl != null && !this.BaseControl.IsLoaded)
            {
                this._isUnloadRegistered = true;
            }
        }
        catch
        {
        }
    }

    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        // Bindings are refreshed before the source is built, so Base64Document already holds the
        // bound value when UpdateSourceAsync reads it.
        this.UpdateBase64OrBinding();
        this.UpdateFilename();
        this.UpdateSourceAsync();
    }

    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        // Any model change first restores the live viewer if it was replaced by the idle bitmap.
        this.SwitchToViewer();

        if (propertyName == nameof(PDFViewerInfo.Resource) || propertyName == nameof(PDFViewerInfo.SourceType))
        {
            // Dropping the filename override makes GetRenderResource fall back to the newly chosen
            // resource.
            _renderResource = null;
            this.UpdateFilename(true);
            this.UpdateSourceAsync();
        }
        else if (propertyName == nameof(PDFViewerInfo.Base64Document))
        {
            this.UpdateBase64OrBinding();
            this.UpdateSourceAsync();
        }
        else if (propertyName == nameof(PDFViewerInfo.Filename))
        {
            UpdateFilename();
        }
        else if (propertyName == nameof(PDFViewerInfo.Page))
        {
            UpdatePage(this.Model.Page);
        }
        else if (propertyName == nameof(PDFViewerInfo.FitToScreen) || propertyName == nameof(PDFViewerInfo.Zoom))
        {
            UpdateZoom();
        }
        else if (propertyName == nameof(PDFViewerInfo.Height) || propertyName == nameof(PDFViewerInfo.Width) || propertyName == nameof(PDFViewerInfo.Margin))
        {
            // Size and margin changes also go through UpdateZoom, which copies Height and Width
            // onto the viewer before reapplying the zoom mode.
            UpdateZoom();
        }
        else if (propertyName == nameof(PDFViewerInfo.Background))
        {
            if (this.BaseControl != null)
            {
                this.BaseControl.Background = this.Background;
            }
        }
    }

    /// <summary>
    /// Guards UpdateSourceAsync against reentry; a call made while another is running returns
    /// immediately and is not queued.
    /// </summary>
    private bool _sourceUpdating;
    protected virtual async Task UpdateSourceAsync()
    {
        if (_sourceUpdating)
            return;

        try
        {
            _sourceUpdating = true;
            PdfLoadedDocument pdfDocument = null;

            if (Model.SourceType == PdfSourceTypes.Base64)
            {
                byte[] data = ConvertFromBase64(Base64Document);

                if (data != null && data.Length > 0)
                {
                    pdfDocument = new PdfLoadedDocument(data);
                }
            }
            else if (GetRenderResource() is not null)
            {
                // The document is parsed from the resource stream; GetRenderResource is evaluated
                // again here, so the override still takes precedence.
                Stream stream = await GetRenderResource().GetStream();
                pdfDocument = new PdfLoadedDocument(stream);
            } 
            else { pdfDocument = null; }
            

            if (this.BaseControl != null)
            {
                // The old viewer is detached before removal so its DocumentLoaded no longer drives
                // zoom and page handling.
                this.BaseControl.DocumentLoaded -= OnBaseControlDocumentLoaded;
                try
                {
                    if (BaseControl.LoadedDocument != null && BaseControl.IsLoaded)
                        this.BaseControl.Unload(cascade: true);
                }
                catch (Exception ex)
                { 
                    LogHelper.Error(ex);
                }
                this._baseControlGrid.Children.Remove(BaseControl);
                this.BaseControl = null;
            }

            if (pdfDocument == null)
            {
                // With no document the item stays empty, but the designer is still told to refresh
                // the display name.
                this.ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                return;
            }

            this.BaseControl = new PdfDocumentView();
            this.BaseControl.Background = this.Background;
            this.BaseControl.Width = this.Width;
            this.BaseControl.Height = this.Height;
            this.BaseControl.DocumentLoaded += OnBaseControlDocumentLoaded;
            Grid.SetColumn(this.BaseControl, 0);
            this._baseControlGrid.Children.Add(this.BaseControl);
            this.BaseControl.Load(pdfDocument);
            this.ContainingDesigner.RaiseDisplayNameChangedEvent(this);
            // Each successful load starts the idle timer that later swaps the viewer for a
            // snapshot.
            BaseControl.DocumentLoaded += (s, e) => this.SwitchToBitmap();
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
        finally
        {
            _sourceUpdating = false;
        }
    }

    private ResourceInfo GetRenderResource()
    {
        // A resolved filename override wins over the model's selected resource.
        return _renderResource ?? this.Model.Resource;
    }

    /// <summary>
    /// Clears any earlier binding first, then binds Filename if the designer turns the model text
    /// into a binding; otherwise the text is assigned as a plain value.
    /// </summary>
    protected void UpdateFilenameOrBinding()
    {
        string filename = this.Model.Filename;

        if (BindingOperations.IsDataBound(this, FilenameProperty))
        {
            BindingOperations.ClearBinding(this, FilenameProperty);
        }

        if (filename != null)
        {
            var binding = this.ContainingDesigner.GetBinding(filename, false, true, UpdateItemIndexAndParametersForTemplateGeneration);

            if (binding != null)
            {
                this.SetBinding(FilenameProperty, binding);
                return;
            }

        }


        Filename = filename;
    }

    private void OnFilenameChanged(string filename)
    {
        // Filename-driven switching applies only to resource-sourced viewers.
        if (Model == null || Model.SourceType != PdfSourceTypes.Resource)
            return;

        ResourceInfo resource = ResolveResourceForFilename(filename);

        // Reference equality avoids a reload when the filename resolves to the resource that is
        // already rendered.
        if (ReferenceEquals(resource, GetRenderResource()))
            return;

        _renderResource = resource;
        _ = UpdateSourceAsync();
    }

    private ResourceInfo ResolveResourceForFilename(string filename)
    {
        ResourceInfo selectedResource = Model.Resource;
        if (selectedResource is null || string.IsNullOrWhiteSpace(filename))
            return selectedResource;

        // Looks up a resource by the selected resource's path and the given filename, and falls
        // back to the selected resource when nothing matches.
        return ObdenixProject.Package.Resources.GetByResourcePathAndFilename(selectedResource, filename) ?? selectedResource;
    }

    /// <summary>
    /// Same pattern as UpdateFilenameOrBinding, for the Base64 text.
    /// </summary>
    protected void UpdateBase64OrBinding()
    {
        string base64 = this.Model.Base64Document;

        if (BindingOperations.IsDataBound(this, Base64DocumentProperty))
        {
            BindingOperations.ClearBinding(this, Base64DocumentProperty);
        }

        if (base64 != null)
        {
            var binding = this.ContainingDesigner.GetBinding(base64, false, true, UpdateItemIndexAndParametersForTemplateGeneration);

            if (binding != null)
            {
                this.SetBinding(Base64DocumentProperty, binding);
                return;
            }
        }

        Base64Document = base64;
    }


    /// <summary>
    /// Returns null for blank or malformed input rather than throwing, so UpdateSourceAsync treats
    /// it as no document.
    /// </summary>
    private static byte[] ConvertFromBase64(string base64)
    {
        if (string.IsNullOrWhiteSpace(base64))
            return null;

        try
        {
            // Everything up to the first comma is dropped, so a data URI prefix such as
            // "prefix,XYZ=" leaves only "XYZ=" to decode.
            int commaIndex = base64.IndexOf(',');
            if (commaIndex >= 0)
            {
                base64 = base64.Substring(commaIndex + 1);
            }

            return Convert.FromBase64String(base64.Trim());
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// Keeps Model.Filename in step with the resource's filename unless the user changed it. When
    /// forced, or when both Filename and LastResourceFilename are null, the resource filename is
    /// written. Otherwise it is only updated while the current name still equals the last resource
    /// filename. Example: last "a.pdf", current "a.pdf", new resource "b.pdf" gives "b.pdf", while
    /// a custom "c.pdf" is left alone.
    /// </summary>
    protected void UpdateFilename(bool forceFileNameUpdate = false)
    {
        string resourceFilename = ObdenixProject.Package.Resources.GetResourceFilename(this.Model.Resource);

        if (forceFileNameUpdate || (this.Model.LastResourceFilename == null && this.Model.Filename == null))
        {
            // In the forced case a non-blank filename is replaced only when it is not a binding
            // expression.
            if (string.IsNullOrWhiteSpace(this.Model.Filename) || Helpers.BindingHelper.GetBinding(this.Model.Filename) is null)
            {
                this.Model.Filename = resourceFilename;
            }
        }
        else if (Helpers.BindingHelper.GetBinding(this.Model.Filename) is null && !string.IsNullOrWhiteSpace(this.Model.Filename) && !string.IsNullOrWhiteSpace(resourceFilename) && !this.Model.Filename.Equals(resourceFilename) && this.Model.LastResourceFilename == this.Model.Filename)
        {
            this.Model.Filename = resourceFilename;
        }

        this.UpdateFilenameOrBinding();

        // Recorded after every call so the next call can tell whether the user has edited the name
        // since.
        this.Model.LastResourceFilename = resourceFilename;
    }

    protected virtual void UpdatePage(int page)
    {
        try
        {
            if (this.BaseControl.IsLoaded)
            {
                int pageCount = this.BaseControl.PageCount;
                // Page is one-based and clamped into range before conversion to a zero-based
                // index; for example, page 0 goes to index 0, and page 9 of a 5-page document goes
                // to index 4.
                int realPage = page < 1 ? 1 : page;
                if (pageCount > 0 && realPage > pageCount)
                {
                    realPage = pageCount;
                }

                this.BaseControl.GoToPageAtIndex(realPage - 1);
            }
        }
        catch
        {
        }
    }

    protected virtual void UpdateZoom()
    {
        try
        {
            if (this.BaseControl.IsLoaded)
            {
                BaseControl.Height = this.Height;
                this.BaseControl.Width = this.Width;

                // FitHeight maps to the viewer's FitPage mode; only the default mode applies the
                // numeric Model.Zoom.
                switch (this.Model.FitToScreen)
                {
                    case PdfViewMode.FitHeight:
                        this.BaseControl.ZoomMode = ZoomMode.FitPage;
                        break;
                    case PdfViewMode.FitWidth:
                        this.BaseControl.ZoomMode = ZoomMode.FitWidth;
                        break;
                    default:
                        this.BaseControl.ZoomMode = ZoomMode.Default;
                        this.BaseControl.ZoomTo(this.Model.Zoom);
                        break;
                }
            }
        }
        catch
        {
        }
    }

    protected virtual void OnBaseControlDocumentLoaded(object sender, EventArgs e)
    {
        try
        {
            // Completes an unload requested by OnUnloaded while the document was still loading.
            if (this._isUnloadRegistered)
            {
                this.BaseControl.Unload(cascade: true);
                _isUnloadRegistered = false;
            }
            else
            {
                this.UpdateZoom();
                this.UpdatePage(this.Model.Page);
            }
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    /// <summary>
    /// Waits ten seconds, then renders the shadow frame into a bitmap, hides and unloads the
    /// viewer, and shows the bitmap in its place. A newer call, or any cancel of _cts, ends the
    /// wait without switching.
    /// </summary>
    private async void SwitchToBitmap()
    {
        this._cts.Cancel();
        this._cts = new CancellationTokenSource();

        try
        {
            await Task.Delay(10000, _cts.Token);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        if (this.BaseControl == null || this._idleBitmap == null || this._shadow == null || this._baseControlGrid == null)
        {
            return;
        }

        // The snapshot uses the item's actual size, truncated to whole pixels, at 96 DPI.
        RenderTargetBitmap bitmap = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(this._shadow);

        this._idleBitmap.Source = bitmap;
        this.BaseControl.Visibility = Visibility.Hidden;
        this.BaseControl.Unload(cascade: true);
        this._baseControlGrid.Children.Remove(this.BaseControl);
        this._idleBitmap.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Reverses SwitchToBitmap: a hidden viewer is rebuilt through UpdateSourceAsync and shown
    /// again, and a new idle timer is started.
    /// </summary>
    private async void SwitchToViewer()
    {
        if (this.BaseControl is null)
            return;

        if (this.BaseControl.Visibility == Visibility.Visible)
        {
            return;
        }

        await this.UpdateSourceAsync();
        this._idleBitmap.Visibility = Visibility.Hidden;

        // UpdateSourceAsync may leave no viewer, for example when the source yields no document.
        if (this.BaseControl is null)
            return;

        this.BaseControl.Visibility = Visibility.Visible;
        this.SwitchToBitmap();
    }

    public static ControlInfo CreateModel()
    {
        return new PDFViewerInfo();
    }

    public override void DefaultAction()
    {
        if (this.Model is PDFViewerInfo model)
        {
            // These template designer context values are read before a new scope opens and are
            // then set again inside it, so the dialog sees the same values.
            var templteDesigner = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerActive);
            var templteDesignerAcLevel = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerAcTile);
            var templteDesignerSource = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSource);
            var templteDesignerSmodel = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSModel);
            var templteDesignerSrcIdx = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSrcIdx);
            var templteDesignerSubDesign = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSubDes);
            var templteDesignerSubModel = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSubMdl);

            using (ObjectContext.BeginScope())
            {
                ObjectContext.Set(ObdenixProject.Package);
                ObjectContext.Set(ObjectContextID.TemplateDesignerActive, templteDesigner);
                ObjectContext.Set(ObjectContextID.TemplateDesignerAcTile, templteDesignerAcLevel);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSource, templteDesignerSource);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSModel, templteDesignerSmodel);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSrcIdx, templteDesignerSrcIdx);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSubDes, templteDesignerSubDesign);
                ObjectContext.Set(ObjectContextID.TemplateDesignerSubMdl, templteDesignerSubModel);

                // The resource dialog runs synchronously on the UI thread, and the model's
                // resource is replaced only after a confirmed, non-null choice.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        SelectResourceDialog dialog = new SelectResourceDialog(ResourceInfoTypes.PDF)
                        {
                            Owner = MainWindow.Current,
                        };

                        if (dialog.ShowDialog() == true)
                        {
                            if (dialog.Resource != null)
                            {
                                model.Resource = dialog.Resource;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors from the dialog are reported to the user instead of propagating.
                        MessageBoxHelper.ShowError(MainWindow.Current, ex);
                    }
                }));
            }
        }
    }
}
