/*
 * Hosts a Chromium browser that loads a viewer page and drives it only through named script
 * functions. When the main frame finishes loading, _pageLoaded is set and texts, model, background
 * and active colour are pushed in that order; every push method returns early before that point or
 * once the browser is disposed. Model changes are routed by property name: Resource reloads the
 * model and refills the parts list, ActiveColor pushes only the colour, and other properties go to
 * the base class, with Background also pushed to the page. Loading a resource buffers its bytes,
 * hashes them, and either sends a cached mesh or has the page stage and tessellate the source,
 * then caches the returned mesh.
 */
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Obdenix.Common.Helpers;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ObdenixProject = Obdenix.Designer.Core.ObdenixProject;

namespace Obdenix.Designer.Controls
{
    internal class StepViewerItem : DesignerControl<ChromiumWebBrowser, StepViewerInfo>
    {
        /// <summary>
        /// Assigned as the browser address in InitializeTemplate; script calls made before this
        /// page's main frame has loaded are skipped.
        /// </summary>
        internal const string ViewerUrl = "pbasset://stepviewer/StepViewer.html";

        /// <summary>
        /// Upper bound for the promise that tessellates a staged model in RenderAndCacheAsync.
        /// </summary>
        private static readonly TimeSpan TessellationTimeout = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Set only in OnFrameLoadEnd for the main frame and never reset; every Push method checks
        /// it first.
        /// </summary>
        private bool _pageLoaded;
        /// <summary>
        /// Created once and reused across repeated template applications; attached in
        /// InitializeTemplate and detached in OnUnloaded.
        /// </summary>
        private CefRasterScaleTracker _rasterScale;

        static StepViewerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StepViewerItem),
                new FrameworkPropertyMetadata(typeof(StepViewerItem)));
        }

        public StepViewerItem()
            : this(new StepViewerInfo())
        {
        }

        public StepViewerItem(StepViewerInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// True only while no resource is chosen, so dragging falls back to the default action that
        /// opens the resource dialog.
        /// </summary>
        public override bool UseDefaultActionOnDrag => Model.Resource == null;

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            Mover = GetTemplateChild("Mover") as MoveThumb;
            // The request handler is installed before Address is set, so the viewer page's own
            // load already passes through it.
            BaseControl.RequestHandler = new WebViewCefItemRequestHandler();
            BaseControl.FrameLoadEnd += OnFrameLoadEnd;
            BaseControl.Address = ViewerUrl;

            _rasterScale ??= new CefRasterScaleTracker(this, () => BaseControl);
            _rasterScale.Attach();
        }

        private void OnFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // Subframes also raise this event; only the main frame marks the page ready. Texts go
            // first so the localized status strings are in place before the model starts loading.
            if (e.Frame.IsMain)
            {
                _pageLoaded = true;
                PushTexts();
                PushModel();
                PushBackground();
                PushActiveColor();
            }
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            // Resource and ActiveColor are handled completely here and return without calling the
            // base implementation.
            if (propertyName == nameof(StepViewerInfo.Resource))
            {
                // The parts list is refilled only on a resource change, not on the initial push
                // after page load.
                PushModel(refillPartsList: true);
                return;
            }

            if (propertyName == nameof(StepViewerInfo.ActiveColor))
            {
                PushActiveColor();
                return;
            }

            base.UpdateVisualOnModelChanged(propertyName);

            if (propertyName == nameof(StepViewerInfo.Background))
            {
                PushBackground();
            }
        }

        private void PushActiveColor()
        {
            try
            {
                if (!_pageLoaded || BaseControl.IsDisposed)
                {
                    return;
                }

                // A null colour is sent as an empty string.
                BaseControl.EvaluateScriptAsync("pbSetActiveColor", Model.ActiveColor ?? string.Empty);
            }
            catch (Exception)
            {
                // OK
            }
        }

        private void PushBackground()
        {
            try
            {
                if (!_pageLoaded || BaseControl.IsDisposed)
                {
                    return;
                }

                // A null Background gives a null brush, which ToCssColor turns into "transparent".
                var brush = Model.Background != null
                    ? ColorHelper.GetSolidColorOrGradientFromAString(Model.Background)
                    : null;
                BaseControl.EvaluateScriptAsync("pbSetBackground", ToCssColor(brush));
            }
            catch (Exception)
            {
                // OK
            }
        }

        /// <summary>
        /// Only a solid brush with nonzero alpha becomes a hex colour, and its alpha is dropped:
        /// ARGB 80,FF,00,00 gives "#FF0000". Gradients, null and fully transparent colours give
        /// "transparent".
        /// </summary>
        private static string ToCssColor(System.Windows.Media.Brush brush)
        {
            if (brush is System.Windows.Media.SolidColorBrush solid && solid.Color.A > 0)
            {
                var c = solid.Color;
                return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            }

            return "transparent";
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // FrameLoadEnd is unhooked before the browser is disposed.
            base.OnUnloaded(sender, e);

            _rasterScale?.Detach();

            if (BaseControl != null)
            {
                BaseControl.FrameLoadEnd -= OnFrameLoadEnd;
                BaseControl.Dispose();
            }
        }

        private async void PushModel(bool refillPartsList = false)
        {
            try
            {
                if (!_pageLoaded || BaseControl.IsDisposed)
                {
                    return;
                }

                // With no resource the page is cleared and nothing is read.
                var resource = Model.Resource;
                if (resource == null)
                {
                    BaseControl.EvaluateScriptAsync("pbClear");
                    return;
                }

                byte[] bytes;
                // The whole stream is buffered because the bytes are needed twice: for the cache
                // hash and as base64 for staging.
                using (var stream = await resource.GetStream(CancellationToken.None))
                using (var ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    bytes = ms.ToArray();
                }

                // Checked again after the awaits, since the item may have been unloaded while the
                // stream was read.
                if (BaseControl.IsDisposed)
                {
                    return;
                }

                // The cache file is keyed by resource ID in the temp package folder; the source
                // hash lets TryRead reject an entry whose source bytes have changed.
                var cacheFilePath = StepMeshCacheHelper.GetFilePath(ObdenixProject.TempPackageFolderPath, resource.ID);
                var sourceHash = StepMeshCacheHelper.ComputeSourceHash(bytes);

                if (StepMeshCacheHelper.TryRead(cacheFilePath, sourceHash, out var cached))
                {
                    BaseControl.EvaluateScriptAsync("pbLoadMeshBase64", Convert.ToBase64String(cached));

                    if (refillPartsList)
                    {
                        StepViewerPartsListHelper.TryFill(Model);
                    }

                    return;
                }

                // A stale or unreadable entry is removed before rendering, so no old mesh remains
                // if the new render fails.
                StepMeshCacheHelper.Delete(cacheFilePath);
                await RenderAndCacheAsync(bytes, GetModelName(resource), cacheFilePath, sourceHash);

                if (refillPartsList)
                {
                    StepViewerPartsListHelper.TryFill(Model);
                }
            }
            catch (Exception)
            {
                // OK
            }
        }

        /// <summary>
        /// Two script steps: pbStageStep receives the base64 source and model name, then
        /// pbFlushStagedStep(true) is awaited as a promise for up to TessellationTimeout. A failed
        /// step or a disposed browser ends the method; only a non-empty base64 string result is
        /// decoded and written to the cache.
        /// </summary>
        private async Task RenderAndCacheAsync(byte[] bytes, string modelName, string cacheFilePath, byte[] sourceHash)
        {
            var stageResult = await BaseControl.EvaluateScriptAsync("pbStageStep", Convert.ToBase64String(bytes),
                modelName);
            if (stageResult?.Success != true || BaseControl.IsDisposed)
            {
                return;
            }

            var renderResult = await BaseControl.EvaluateScriptAsPromiseAsync("return window.pbFlushStagedStep(true);",
                TessellationTimeout);
            if (renderResult?.Success != true || BaseControl.IsDisposed)
            {
                return;
            }

            if (renderResult.Result is string base64 && base64.Length > 0 && cacheFilePath != null)
            {
                StepMeshCacheHelper.TryWrite(cacheFilePath, sourceHash, Convert.FromBase64String(base64));
            }
        }

        private void PushTexts()
        {
            try
            {
                if (!_pageLoaded || BaseControl.IsDisposed)
                {
                    return;
                }

                // The six localized strings are serialized to JSON and passed to the page in a
                // single call.
                var texts = new StepViewerTexts(
                    ResourcesHelper.GetValue("StepViewer_StatusNoModel"),
                    ResourcesHelper.GetValue("StepViewer_StatusLoading"),
                    ResourcesHelper.GetValue("StepViewer_ErrorInvalidData"),
                    ResourcesHelper.GetValue("StepViewer_ErrorNotReadable"),
                    ResourcesHelper.GetValue("StepViewer_ErrorTooLarge"),
                    ResourcesHelper.GetValue("StepViewer_ErrorLoadFailed"));
                BaseControl.EvaluateScriptAsync("pbSetTexts", JsonConvert.SerializeObject(texts));
            }
            catch (Exception)
            {
                // OK
            }
        }

        /// <summary>
        /// Uses the file name of the resource path when one exists, otherwise the resource name.
        /// </summary>
        private static string GetModelName(ResourceInfo resource)
        {
            return string.IsNullOrEmpty(resource.Path)
                ? resource.Name
                : Path.GetFileName(resource.Path);
        }

        /// <summary>
        /// TryUseChromium runs before a model is created; if it throws, the error is shown and null
        /// is returned instead of a model.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            try
            {
                ChromiumHelper.TryUseChromium();

                return new StepViewerInfo();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
                return null;
            }
        }

        public override void DefaultAction()
        {
            // Runs on the application dispatcher; Model.Resource is replaced only when the dialog
            // is confirmed with a resource selected.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    var dialog = new SelectResourceDialog(ResourceInfoTypes.All) { Owner = MainWindow.Current };
                    if (dialog.ShowDialog() == true && dialog.Resource != null)
                    {
                        Model.Resource = dialog.Resource;
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, ex);
                }
            });
        }
    }
}
