/*
 * Shows an image in the designer and keeps the item's displayed filename in step with the model's
 * resource. In Base64 mode the image comes from a Base64 string; in any other mode it comes from
 * the model's resource or a render-time override. Model changes go through
 * UpdateVisualOnModelChanged into UpdateFilename, UpdateBase64OrBinding and UpdateSource. The
 * Filename and Base64Image dependency properties hold either the model's literal value or a
 * binding that the containing designer builds from it. When Filename changes, OnFilenameChanged
 * resolves a sibling resource and keeps it as an override without touching the model. UpdateSource
 * loads asynchronously, and a shared counter lets only the newest request set the image.
 */
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DragDataResourceTypes = Obdenix.Designer.Core.DragDataResourceTypes;
using DragDataTypes = Obdenix.Designer.Core.DragDataTypes;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Implements IResizeAction so that double-clicking a resize thumb writes the rendered image
    /// size back into the model.
    /// </summary>
    internal class ImageItem : DesignerControl<Image, ImageInfo>, IResizeAction
    {
        #region Dependency Properties 

        /// <summary>
        /// Fallback image loaded through a pack URI whenever no Base64 data or resource is
        /// available, or when loading one throws.
        /// </summary>
        public const string DefaultImage = "pack://application:,,,/Resources/Images/DefaultImage.png";

        public static readonly DependencyProperty ImageOpacityProperty = DependencyProperty.Register(
            "ImageOpacity",
            typeof(int),
            typeof(ImageItem),
            new PropertyMetadata(100));

        /// <summary>
        /// Each change, whether set literally or through a binding, is routed to OnFilenameChanged,
        /// which may switch the rendered resource.
        /// </summary>
        public static readonly DependencyProperty FilenameProperty = DependencyProperty.Register(
            "Filename",
            typeof(string),
            typeof(ImageItem),
            new PropertyMetadata(null, OnFilenamePropertyChanged));

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius",
            typeof(int),
            typeof(ImageItem),
            new PropertyMetadata(100));

        public static readonly DependencyProperty ImageStretchProperty = DependencyProperty.Register(
            "ImageStretch",
            typeof(bool),
            typeof(ImageItem),
            new PropertyMetadata(false));

        /// <summary>
        /// Read by UpdateSource in Base64 mode; UpdateBase64OrBinding sets it to the model's
        /// literal value, to a binding, or to null.
        /// </summary>
        public static readonly DependencyProperty Base64ImageProperty = DependencyProperty.Register(
            "Base64Image",
            typeof(string),
            typeof(ImageItem),
            new PropertyMetadata(string.Empty));

        #endregion

        /// <summary>
        /// Clip geometry taken from the template part "Rectangle"; its Rect follows the image's
        /// actual size and its radii follow the model's corner radius.
        /// </summary>
        private RectangleGeometry rectanlge;
        /// <summary>
        /// Resource resolved from Filename that replaces Model.Resource for rendering only; null
        /// means Model.Resource itself is rendered.
        /// </summary>
        private ResourceInfo _renderResource;
        /// <summary>
        /// Incremented by every UpdateSource call so that a load finishing after a newer call can
        /// tell it is stale.
        /// </summary>
        private int _sourceUpdateToken;

        /// <summary>
        /// True only for a resource-mode image that has no resource assigned yet.
        /// </summary>
        public override bool UseDefaultActionOnDrag => Model.SourceType == ImageSourceTypes.Resource && Model.Resource == null;

        public int ImageOpacity
        {
            get { return (int)GetValue(ImageOpacityProperty); }
            set { SetValue(ImageOpacityProperty, value); }
        }

        public string Filename
        {
            get { return (string)GetValue(FilenameProperty); }
            set { SetValue(FilenameProperty, value); }
        }

        private static void OnFilenamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageItem)d).OnFilenameChanged(e.NewValue as string);
        }

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public bool ImageStretch
        {
            get { return (bool)GetValue(ImageStretchProperty); }
            set { SetValue(ImageStretchProperty, value); }
        }

        public string Base64Image
        {
            get { return (string)GetValue(Base64ImageProperty); }
            set { SetValue(Base64ImageProperty, value); }
        }

        protected Grid DropFeedbackLayer { get; set; }
        protected TextBlock DropFeedbackMessage { get; set; }

        static ImageItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageItem), new FrameworkPropertyMetadata(typeof(ImageItem)));
        }

        public ImageItem() : this(new ImageInfo()) { }
        public ImageItem(ImageInfo model) : base(model) { }


        /// <summary>
        /// Selecting an item whose filename is empty forces the filename to be filled from the
        /// current resource.
        /// </summary>
        protected override void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            base.OnIsSelectedChanged(oldValue, newValue);

            if (newValue && Model.Filename.IsNullOrWhiteSpace())
            {
                UpdateFilename(true);
            }
        }

        /// <summary>
        /// UpdateVisual and the SizeChanged handler use these parts without null checks, so the
        /// template must provide them and this method must run before them.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            DropFeedbackLayer = GetTemplateChild("DropFeedbackLayer") as Grid;
            DropFeedbackMessage = GetTemplateChild("DropFeedbackMessage") as TextBlock;
            rectanlge = GetTemplateChild("Rectangle") as RectangleGeometry;

            // Keeps the clip rectangle the same size as the rendered image.
            BaseControl.SizeChanged += BaseControl_SizeChanged;
            
        }

        /// <summary>
        /// Base64 bindings are refreshed first so UpdateSource reads the current Base64Image.
        /// UpdateFilename can already start a load through OnFilenameChanged; the token makes the
        /// final UpdateSource call win.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateBase64OrBinding();
            UpdateFilename();
            UpdateSource();
            
            // Model opacity is a percentage; for example 40 becomes 0.4.
            BaseControl.Opacity = Model.ImageOpacity / 100D;
            // Only the bottom-left radius is read and applied to both axes, so a BottomLeft of 8
            // rounds every corner by 8.
            rectanlge.RadiusX = Model.CornerRadius.BottomLeft;
            rectanlge.RadiusY = Model.CornerRadius.BottomLeft;
            // Fill stretches to the item bounds and may distort the image; Uniform keeps the
            // aspect ratio.
            BaseControl.Stretch = Model.ImageStretch ? Stretch.Fill : Stretch.Uniform;
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            // The override was resolved against the old resource, so it is dropped and the
            // filename is forced from the new resource before reloading.
            if (propertyName == "Resource" || propertyName == "SourceType")
            {
                _renderResource = null;
                UpdateFilename(true);
                UpdateSource();
            }
            else if (propertyName == "Base64Image")
            {
                UpdateBase64OrBinding();
                UpdateSource();
            }
            else if (propertyName == "Filename")
            {
                // Only refreshes the filename and its binding; a reload happens through
                // OnFilenameChanged only if the resolved resource differs.
                UpdateFilename();
            }
            else if (propertyName == "ImageOpacity")
            {
                BaseControl.Opacity = Model.ImageOpacity / 100D;
            }
            else if (propertyName == "CornerRadius")
            {
                rectanlge.RadiusX = Model.CornerRadius.BottomLeft;
                rectanlge.RadiusY = Model.CornerRadius.BottomLeft;
            }
            else if (propertyName == "ImageStretch")
            {
                BaseControl.Stretch = Model.ImageStretch ? Stretch.Fill : Stretch.Uniform;
            }
        }

        private void BaseControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            rectanlge.Rect = new Rect(0, 0, BaseControl.ActualWidth, BaseControl.ActualHeight);
        }

        /// <summary>
        /// Chooses the image: in Base64 mode it decodes Base64Image; otherwise it uses the default
        /// when there is no resource, or builds the image from the resource directly or from its
        /// stream. Every failure is logged and replaced by the default image.
        /// </summary>
        protected async void UpdateSource()
        {
            // Claims this call's sequence number before any await.
            int token = ++_sourceUpdateToken;

            ImageSource src = null;

            ImageSourceConverter converter = new ImageSourceConverter();
            src = null;
            // The resource is captured once, so a later override change does not alter this load;
            // the token check afterwards handles that case.
            var resource = GetRenderResource();

            if (Model.SourceType == ImageSourceTypes.Base64)
            {
                if (!string.IsNullOrWhiteSpace(Base64Image))
                {
                    try
                    {
                        src = CreateBitmapFromBase64(Base64Image);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        src = (ImageSource)converter.ConvertFromString(DefaultImage);
                    }
                }
                else
                {
                    src = (ImageSource)converter.ConvertFromString(DefaultImage);
                }
            }
            else if (resource == null)
            {
                src = (ImageSource)converter.ConvertFromString(DefaultImage);
            }
            else
            {
                try
                {
                    //some image sources like database images can directly create image sources
                    if(resource.CanCreateImageDirectly)
                    {
                        src = resource.CreateImage();
                    }
                    else
                    {
                        // While this await is pending, another UpdateSource call may start and
                        // take a newer token.
                        using (var stream = await resource.GetStream(CancellationToken.None))
                        {
                            src = ImageHelper.LoadFromStream(stream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                    src = (ImageSource)converter.ConvertFromString(DefaultImage);
                }
            }

            // Stale results are dropped. Example: call 1 waits on a slow stream and call 2
            // finishes first; when call 1 resumes, 1 != 2, so call 2's image stays.
            if (token != _sourceUpdateToken)
            {
                return;
            }

            BaseControl.Source = src;
            // The display name is refreshed only when an image is actually applied.
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);

        }

        // Render-time resource override produced by ResolveResourceForFilename when the
        // Filename points at a sibling image of the model's Resource. Cleared when Resource is replaced.
        private ResourceInfo GetRenderResource() => _renderResource ?? Model.Resource;

        /// <summary>
        /// Clears any previous binding first so it cannot keep overriding the new value. The
        /// designer then tries to turn the model filename into a binding, and the literal string is
        /// used if it cannot.
        /// </summary>
        protected void UpdateFilenameOrBinding()
        {
            var filename = Model.Filename;

            if (BindingOperations.IsDataBound(this, FilenameProperty))
            {
                BindingOperations.ClearBinding(this, FilenameProperty);
            }
            if (filename != null)
            {
                var b = ContainingDesigner.GetBinding(filename, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (b != null)
                {
                    SetBinding(FilenameProperty, b);
                    return;
                }
            }
            Filename = filename;
        }

        private void OnFilenameChanged(string filename)
        {
            // Filename selects a resource only in resource mode; other modes ignore it.
            if (Model == null || Model.SourceType != ImageSourceTypes.Resource)
            {
                return;
            }

            var resource = ResolveResourceForFilename(filename);
            // Skips the reload when the resolved resource is the one already rendered.
            if (resource == GetRenderResource())
            {
                return;
            }

            // Stores null rather than the model's own resource, so GetRenderResource keeps
            // following Model.Resource.
            _renderResource = resource == Model.Resource ? null : resource;
            UpdateSource();
        }

        /// <summary>
        /// Lookup order: a package resource with the same resource path and the given filename,
        /// then a network-share file in the same folder, then the base resource itself. An empty
        /// filename or a missing base returns the base unchanged.
        /// </summary>
        private ResourceInfo ResolveResourceForFilename(string filename)
        {
            var baseResource = Model.Resource;
            if (baseResource == null || filename.IsNullOrWhiteSpace())
            {
                return baseResource;
            }

            var sibling = ObdenixProject.Package!.Resources
                .GetByResourcePathAndFilename(baseResource, filename);
            if (sibling != null)
            {
                return sibling;
            }

            return CreateNetworkShareSibling(baseResource, filename) ?? baseResource;
        }

        /// <summary>
        /// Works on a clone so the model's resource keeps its path. Returns null for other resource
        /// kinds, for names that cannot be resolved, and for a path equal to the original.
        /// </summary>
        private static NetworkShareFileDirectResourceInfo? CreateNetworkShareSibling(
            ResourceInfo baseResource,
            string filename)
        {
            if (baseResource is not NetworkShareFileDirectResourceInfo src)
            {
                return null;
            }

            var siblingPath = ResolveSiblingPath(src.FilePath, filename);
            // The comparison ignores case, so "A.PNG" next to "a.png" counts as the same file and
            // the base resource is kept.
            if (siblingPath == null || siblingPath.Equals(src.FilePath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (src.Clone() is not NetworkShareFileDirectResourceInfo sibling)
            {
                return null;
            }
            sibling.FilePath = siblingPath;
            return sibling;
        }

        private static string? ResolveSiblingPath(string basePath, string filename)
        {
            // Only plain file names are resolved as siblings; names carrying a separator
            // or pointing at a directory entry do not denote a file in the same folder.
            if (filename.Contains('/') || filename.Contains('\\') || filename == "." || filename == "..")
            {
                return null;
            }

            if (basePath.IsNullOrWhiteSpace())
            {
                return null;
            }

            // Whichever separator occurs last wins, so mixed separators work. Example:
            // "\\host\pics/a.png" with "b.png" gives "\\host\pics/b.png"; a path with no separator
            // gives null.
            int sep = Math.Max(basePath.LastIndexOf('/'), basePath.LastIndexOf('\\'));
            return sep >= 0 ? basePath.Substring(0, sep + 1) + filename : null;
        }

        /// <summary>
        /// Works like UpdateFilenameOrBinding, except that a null model value explicitly sets
        /// Base64Image to null.
        /// </summary>
        protected void UpdateBase64OrBinding()
        {
            var base64Image = Model.Base64Image;

            if (BindingOperations.IsDataBound(this, Base64ImageProperty))
            {
                BindingOperations.ClearBinding(this, Base64ImageProperty);
            }
            if (base64Image != null)
            {
                var b = ContainingDesigner.GetBinding(base64Image, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (b != null)
                {
                    SetBinding(Base64ImageProperty, b);
                    return;
                }
                else
                {
                    Base64Image = base64Image;
                }
            }
            else
            {
                Base64Image = null;
            }
        }

        /// <summary>
        /// Invalid Base64 makes Convert.FromBase64String throw; UpdateSource catches that and shows
        /// the default image.
        /// </summary>
        private static BitmapImage CreateBitmapFromBase64(string base64)
        {
            // Der Base64-String kann mit oder ohne den
            // data URI Prefix ('data:image/jpeg;base64,...') uebergeben
            // werden.
            int commaIdx = base64.IndexOf(',');
            // Everything up to and including the first comma is dropped, so
            // "data:image/png;base64,AAAA" decodes only "AAAA".
            if (commaIdx >= 0)
            {
                base64 = base64.Substring(commaIdx + 1);
            }

            using var ms = new MemoryStream(Convert.FromBase64String(base64));
            var bitmapImage = new BitmapImage();

            bitmapImage.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the MemoryStream can be disposed on
            // return; Freeze makes the bitmap immutable and usable across threads.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            bitmapImage.Freeze();

            return bitmapImage;
        }
        /// <summary>
        /// When forced or on the first call, the filename is overwritten with the resource filename
        /// unless it is a binding expression. Later calls follow the resource filename only if the
        /// user has not edited it. Example: the resource is renamed from a.png to b.png; Filename
        /// "a.png" with LastResourceFilename "a.png" becomes "b.png", but a hand-typed "logo.png"
        /// is kept.
        /// </summary>
        protected void UpdateFilename(bool forceFileNameUpdate = false)
        {
            var resourceFilename = ObdenixProject.Package!.Resources.GetResourceFilename(Model.Resource);

            if (forceFileNameUpdate || (Model.LastResourceFilename == null && Model.Filename == null)) //first set
            {

                if (Model.Filename.IsNullOrWhiteSpace() || Model.Filename!.GetBinding() == null) // no binding
                {
                    Model.Filename = resourceFilename;
                }
            }
            else
            {
                if (Model.Filename!.GetBinding() == null && !string.IsNullOrWhiteSpace(Model.Filename) && !string.IsNullOrWhiteSpace(resourceFilename) && !Model.Filename!.Equals(resourceFilename))
                {
                    if (Model.LastResourceFilename == Model.Filename) //sync filename with resouce filename, but only if resource filename wasn't edited by hand otherwise do not overwrite with old resource filename
                    {
                        Model.Filename = resourceFilename;
                    }
                }
            }
            UpdateFilenameOrBinding();
            // Recorded after syncing so the next call can tell a hand edit from a stale resource
            // filename.
            Model.LastResourceFilename = resourceFilename;
        }

        /// <summary>
        /// Corner thumbs copy both dimensions, side thumbs copy only the width, and top/bottom
        /// thumbs copy only the height. Any other thumb changes nothing.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            bool updateWidth = false;
            bool updateHeight = false;
            if (thumb == ResizeThumbs.TopLeft || thumb == ResizeThumbs.TopRight || thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
            {
                updateWidth = updateHeight = true;
            }
            else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
            {
                updateWidth = true;
            }
            else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
            {
                updateHeight = true;
            }

            if(updateWidth | updateHeight)
            {
                if (updateWidth)
                {
                    Model.Width = BaseControl.ActualWidth;
                }
                if(updateHeight)
                {
                    Model.Height = BaseControl.ActualHeight;
                }
                UpdateBounds();
            }
        }

        /// <summary>
        /// ObjectContext values are bound to a thread. They are read before a new scope is opened
        /// and then set again, together with the package, inside it, so the dialog started through
        /// the dispatcher sees the same context.
        /// </summary>
        public override void DefaultAction()
        {
            var imageInfo = Model;
            if (imageInfo != null)
            {
                object currentDesigner = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerActive);
                object cachedAC = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerAcTile);
                object source = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSource);
                object sModel = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSModel);
                object sIdx = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSrcIdx);
                object sDesigner = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSubDes);
                object sMdodel = ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSubMdl);

                using (ObjectContext.BeginScope())
                {
                    ObjectContext.Set(ObdenixProject.Package!);
                    ObjectContext.Set(ObjectContextID.TemplateDesignerActive, currentDesigner);
                    ObjectContext.Set(ObjectContextID.TemplateDesignerAcTile, cachedAC);
                    ObjectContext.Set(ObjectContextID.TemplateDesignerSource, source);
                    ObjectContext.Set(ObjectContextID.TemplateDesignerSModel, sModel);
                    ObjectContext.Set(ObjectContextID.TemplateDesignerSrcIdx, sIdx);
                    ObjectContext.Set(ObjectContextID.TemplateDesignerSubDes, sDesigner);
                    ObjectContext.Set(ObjectContextID.TemplateDesignerSubMdl, sMdodel);

                    // We need to use an invoke here, because the ObjectContext is thread bound.
                    // If we show the message box directly, we have set the ObjectContext on two threads
                    // And we have alse copied its value, thin we restor it here again.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            var dialog = new SelectResourceDialog(ResourceInfoTypes.Image)
                            {
                                Owner = MainWindow.Current
                            };

                            // A cancelled dialog or a null selection leaves the model's resource
                            // unchanged.
                            if (dialog.ShowDialog().GetValueOrDefault() && dialog.Resource != null)
                            {
                                imageInfo.Resource = dialog.Resource;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors from creating or showing the dialog are shown to the user
                            // instead of propagating out of the dispatcher call.
                            MessageBoxHelper.ShowError(MainWindow.Current, ex);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Accepts an image resource, or a file list with at least one image file; everything else
        /// is left to the base class.
        /// </summary>
        protected override bool IsDropPossible(DragData dragData)
        {
            if (dragData.IsResourceOfType(DragDataResourceTypes.Image))
            {
                return true;
            }
            else if (dragData.Type == DragDataTypes.Files)
            {
                foreach (var file in dragData.GetFileList())
                {
                    if (FileHelper.GetResourceType(file) == ResourceInfoTypes.Image)
                    {
                        return true;
                    }
                }
            }

            return base.IsDropPossible(dragData);
        }

        protected override void ShowDropFeedback(DragData dragData)
        {
            if (dragData.Type != DragDataTypes.Control)
            {
                // The three conditions reduce to the smallest one, so the message text is emptied
                // unless the item is taller than 50 and wider than 100. A 40 by 500 item clears
                // it, and a 60 by 150 item keeps it.
                if (!(ActualHeight > 220 && ActualWidth > 300)
                    && !(ActualHeight > 120 && ActualWidth > 200)
                    && !(ActualHeight > 50 && ActualWidth > 100))
                {
                    DropFeedbackMessage.Text = string.Empty;
                }

                DropFeedbackLayer.Visibility = Visibility.Visible;
            }
        }

        protected override void HideDropFeedback()
        {
            DropFeedbackLayer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Dropped image files are added to the project first, blocking until the add completes.
        /// Only the first added resource is assigned, and the drop counts as handled even if no
        /// file was added.
        /// </summary>
        protected override bool DoDrop(DragData dragData)
        {
            if (dragData.IsResourceOfType(DragDataResourceTypes.Image))
            {
                // A dragged resource is looked up by id, path or source value and replaces the
                // model's resource; the model change then reloads the image.
                var resource = ObdenixProject.Package!.Resources.GetByIdOrPathOrSourceValue(dragData.Value1!);
                Model.Resource = resource;
                return true;
            }
            else if (dragData.Type == DragDataTypes.Files)
            {
                var files = dragData.GetFileList().Where(f => FileHelper.GetResourceType(f) == ResourceInfoTypes.Image).ToArray();
                var resources = MainWindow.Current.AddResourceAsync(files).GetAwaiter().GetResult();
                if (resources.Length > 0)
                {
                    Model.Resource = new FileResourceInfo() { Path = resources[0].Path };
                }
                return true;
            }

            return base.DoDrop(dragData);
        }

        /// <summary>
        /// Builds an empty ImageInfo model for a new image item.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            return new ImageInfo();
        }
    }
}
