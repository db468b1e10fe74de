/*
 * Hosts a PDF viewer that shows a document either from a bound resource or from a Base64 string,
 * with an assigned Base64 string taking precedence over the resource. Both load paths take a new
 * request number, wait on a shared one-at-a-time lock and then call LoadDocumentAsync. That method
 * builds a fresh PdfDocumentView on the dispatcher and hands the previous view to a background
 * unload, which waits until that view raised DocumentLoaded or 15 seconds passed. After a minute
 * without focus, wheel or zoom activity the control renders a snapshot into an idle image and
 * hides the viewer, and a non-interactive viewer is torn down until it is needed again. A load
 * requested while the control is hidden only sets a flag, and becoming visible or a signal
 * override restarts it.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Controls;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Windows.PdfViewer;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// BaseControl, TemplateApplied, ResourceID and the Signal and Update overrides are inherited.
    /// Here BaseControl always holds the current PdfDocumentView, which is replaced by a new
    /// instance on each load.
    /// </summary>
    public class ObdenixPDFViewer : ObdenixResourceControl<PdfDocumentView>
    {
        /// <summary>
        /// This image shows the rendered snapshot while the live viewer is hidden. It is null when
        /// the template has no "IdleBitmap" part, so the methods below check it before use.
        /// </summary>
        private Image _idleBitmap;
        /// <summary>
        /// This grid is the parent of the live viewer. LoadDocumentAsync returns without creating a
        /// viewer while it is null, so no document is shown without this template part.
        /// </summary>
        private Grid _baseControlGrid;
        /// <summary>
        /// This element is rendered into the snapshot, but the bitmap is sized from this control's
        /// ActualWidth and ActualHeight, not from the shadow's own size.
        /// </summary>
        private ObdenixShadowFrame _shadow;

        // Set when a pdf arrives while the control is not visible; the load resumes once the
        // control becomes visible again.
        private bool _loadDeferred;

        // Completes once the current PdfDocumentView has raised DocumentLoaded. Unloading a view
        // waits (bounded) for it.
        private TaskCompletionSource<bool> _viewReadyTcs;

        // Identifies the most recent pdf update. Only that update may swap the viewer; older ones
        // are dropped. Incremented at the start of every load request.
        private int _updateRequestId;

        // Bytes of the pdf last loaded into the viewer; returned by Base64Document.
        private byte[] _documentBytes;

        // True while the document came from the Base64Document property rather than a resource.
        private bool _base64Active;

        /// <summary>
        /// PageCount is set once, right after Load in LoadDocumentAsync, and keeps its last value
        /// until the next load. ShowNextPage and ShowPreviousPage wrap around using it.
        /// </summary>
        public int PageCount { get; private set; }

        public int Page
        {
            get { return (int)GetValue(PageProperty); }
            set { SetValue(PageProperty, value); }
        }

        /// <summary>
        /// Page is 1-based and defaults to 1. It is not clamped here, so it may hold out-of-range
        /// values, and UpdatePage clamps it only when it moves the viewer.
        /// </summary>
        public static readonly DependencyProperty PageProperty =
            DependencyProperty.Register(nameof(Page), typeof(int), typeof(ObdenixPDFViewer), new PropertyMetadata(1, OnPagePropertyChanged));

        private static void OnPagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = ((ObdenixPDFViewer)d);
            instance.OnPageChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void OnPageChanged(int oldValue, int newValue)
        {
            // Before the template is applied the value is only stored. OnBaseControlDocumentLoaded
            // applies the current Page once a document has finished loading.
            if (!TemplateApplied)
                return;
            UpdatePage(newValue);
        }

        public int Zoom
        {
            get { return (int)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register(nameof(Zoom), typeof(int), typeof(ObdenixPDFViewer), new PropertyMetadata(1, OnZoomPropertyChanged));

        private static void OnZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = ((ObdenixPDFViewer)d);
            instance.OnZoomChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void OnZoomChanged(int oldValue, int newValue)
        {
            if (!TemplateApplied
                || BaseControl == null)
                return;
            // ZoomTo is applied at once whatever FitToScreen says. When a document loads,
            // FitControlToScreen reapplies Zoom only in its default branch.
            BaseControl.ZoomTo(newValue);
        }

        public bool IsInteractive
        {
            get { return (bool)GetValue(IsInteractiveProperty); }
            set { SetValue(IsInteractiveProperty, value); }
        }

        /// <summary>
        /// IsInteractive decides three things: whether scrollbars show, whether the viewer takes
        /// mouse input, and whether the viewer stays alive while the idle snapshot is shown.
        /// </summary>
        public static readonly DependencyProperty IsInteractiveProperty =
            DependencyProperty.Register(nameof(IsInteractive), typeof(bool), typeof(ObdenixPDFViewer), new PropertyMetadata(false, OnIsInteractivePropertyChanged));

        private static void OnIsInteractivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = ((ObdenixPDFViewer)d);
            instance.OnIsInteractiveChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsInteractiveChanged(bool oldValue, bool newValue)
        {
            if (!TemplateApplied
                || BaseControl == null)
                return;
            // Only the scrollbar follows a change here. IsHitTestVisible and the idle-image click
            // handlers are set in SetUpViewer, so they take the new value only when the next
            // viewer is created.
            BaseControl.ShowScrollbar = newValue;
        }

        public int RefreshTime
        {
            get { return (int)GetValue(RefreshTimeProperty); }
            set { SetValue(RefreshTimeProperty, value); }
        }

        public static readonly DependencyProperty RefreshTimeProperty =
            DependencyProperty.Register(nameof(RefreshTime), typeof(int), typeof(ObdenixPDFViewer), new PropertyMetadata(0));

        public bool UsePdfViewer
        {
            get { return (bool)GetValue(UsePdfViewerProperty); }
            set { SetValue(UsePdfViewerProperty, value); }
        }

        public static readonly DependencyProperty UsePdfViewerProperty =
            DependencyProperty.Register(nameof(UsePdfViewer), typeof(bool), typeof(ObdenixPDFViewer), new PropertyMetadata(false));

        public string FitToScreen
        {
            get { return (string)GetValue(FitToScreenProperty); }
            set { SetValue(FitToScreenProperty, value); }
        }

        /// <summary>
        /// FitControlToScreen accepts "FitHeight" (mapped to FitPage) and "FitWidth". Any other
        /// string, null included, uses the default zoom mode plus Zoom.
        /// </summary>
        public static readonly DependencyProperty FitToScreenProperty =
            DependencyProperty.Register(nameof(FitToScreen), typeof(string), typeof(ObdenixPDFViewer), new PropertyMetadata(nameof(ZoomMode.FitWidth)));

        public PdfSourceTypes PdfSourceType
        {
            get { return (PdfSourceTypes)GetValue(PdfSourceTypeProperty); }
            set { SetValue(PdfSourceTypeProperty, value); }
        }

        /// <summary>
        /// When this is set to Base64, CreateResourceIfNeeded skips creating a pdf resource.
        /// </summary>
        public static readonly DependencyProperty PdfSourceTypeProperty =
            DependencyProperty.Register(nameof(PdfSourceType), typeof(PdfSourceTypes), typeof(ObdenixPDFViewer), new PropertyMetadata(PdfSourceTypes.Resource));

        /// <summary>
        /// In-memory pdf document as a Base64 string. When set it takes precedence over the resource
        /// binding; an empty value falls back to the resource.
        /// </summary>
        public string Base64Document
        {
            // Once a document was loaded, its bytes are returned instead of the assigned value.
            get
            {
                // The loaded bytes are re-encoded, so the getter can differ from the assigned
                // string. For example, an assigned "data:application/pdf;base64,AAAA" reads back
                // as "AAAA". Because LoadDocumentAsync also stores resource bytes, after a
                // resource load this returns that resource's pdf as Base64.
                var bytes = _documentBytes;
                if (bytes != null && bytes.Length > 0)
                    return Convert.ToBase64String(bytes);
                // This branch is reached before any load, or after the bytes were cleared when
                // switching back to the resource.
                return AssignedBase64Document;
            }
            set { SetValue(Base64DocumentProperty, value); }
        }

        /// <summary>
        /// The raw dependency property value (the assigned Base64 string).
        /// </summary>
        private string AssignedBase64Document => (string)GetValue(Base64DocumentProperty);

        public static readonly DependencyProperty Base64DocumentProperty =
            DependencyProperty.Register(nameof(Base64Document), typeof(string), typeof(ObdenixPDFViewer), new PropertyMetadata(null, OnBase64DocumentPropertyChanged));

        private static void OnBase64DocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (ObdenixPDFViewer)d;
            instance.OnBase64DocumentChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnBase64DocumentChanged(string oldValue, string newValue)
        {
            // Before the template is applied the value is only stored. UpdateVisual,
            // SwitchToViewer and ResumeDeferredLoad read AssignedBase64Document again later.
            if (!TemplateApplied)
                return;

            if (string.IsNullOrWhiteSpace(newValue))
            {
                // Switching back from Base64 to the resource path: drop the in-memory document and
                // load the existing resource, if any.
                _base64Active = false;
                _documentBytes = null;
                // Without a ResourceID, or when no resource is found, nothing is reloaded and the
                // viewer keeps showing its current content.
                var resource = (ResourceID == null) ? null : RuntimePage.Current.ViewerEngine.ResourceManager.GetResourceByID(ResourceID);
                if (resource != null)
                    _ = UpdateResourceOverrideAsync(resource);
                return;
            }

            _base64Active = true;
            _ = LoadBase64DocumentAsync(newValue);
        }
        /// <summary>
        /// This source cancels the pending idle countdown in SwitchToBitmap. It is replaced each
        /// time a countdown starts, so only the newest countdown can complete.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// This lock is shared by both load paths, by the non-interactive teardown in
        /// SwitchToBitmap and by nothing else. It allows one of them to hold it at a time.
        /// </summary>
        private readonly SemaphoreSlim _updateLock = new SemaphoreSlim(1, 1);


        public ObdenixPDFViewer()
        {
            DefaultStyleKey = typeof(ObdenixPDFViewer);
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        // Resume a deferred pdf load as soon as the control is made visible again.
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // _loadDeferred is set by a load attempted while hidden and by SignalEndOverride.
            // Either way, becoming visible reloads the document.
            if (_loadDeferred && IsVisible)
                ResumeDeferredLoad();
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The parts are fetched with "as", so a missing or mistyped part yields null instead
            // of throwing.
            _idleBitmap = GetTemplateChild("IdleBitmap") as Image;
            _baseControlGrid = GetTemplateChild("BaseControlGrid") as Grid;

            _shadow = GetTemplateChild("Shadow") as ObdenixShadowFrame;
            // This starts the idle countdown straight after template setup. If no viewer exists
            // when the countdown ends, the null checks inside SwitchToBitmap make it return.
            SwitchToBitmap();
        }

        protected override bool CreateResourceIfNeeded()
        {
            // Base64 documents need no pdf resource.
            if (PdfSourceType == PdfSourceTypes.Base64)
                return false;
            return base.CreateResourceIfNeeded();
        }

        protected override void UpdateVisual()
        {
            // The base work runs first. UpdateResourceOverrideAsync returns early while an
            // assigned Base64 string exists, so no resource load can replace the Base64 document
            // started here.
            base.UpdateVisual();
            // A Base64 document takes precedence over a bound pdf resource.
            var b64 = AssignedBase64Document;
            if (!string.IsNullOrWhiteSpace(b64))
            {
                _base64Active = true;
                _ = LoadBase64DocumentAsync(b64);
            }
        }

        protected override void UpdateSource(string source)
        {
            // Switching back to the resource path after a Base64 load: clear the in-memory document.
            bool wasBase64 = _base64Active;
            _base64Active = false;
            if (wasBase64)
                Base64Document = null;

            base.UpdateSource(source);

            // Reload from the resource so the viewer leaves the Base64 document.
            if (wasBase64 && ResourceID != null)
            {
                var resource = RuntimePage.Current.ViewerEngine.ResourceManager.GetResourceByID(ResourceID);
                if (resource != null)
                    _ = UpdateResourceOverrideAsync(resource);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Bring the live viewer back when a property affecting the displayed content changes.
            if (BaseControl != null
                && (e.Property.Name.Equals(nameof(Page))
                    || e.Property.Name.Equals(nameof(Background))
                    || e.Property.Name.Equals(nameof(Width))
                    || e.Property.Name.Equals(nameof(Height))
                    || e.Property.Name.Equals(nameof(IsVisible))
                    || e.Property.Name.Equals(nameof(Source))))
            {
                SwitchToViewer();
            }
        }

        private void SetUpViewer()
        {
            // SetUpViewer runs for every new view, so these handlers belong to that view only. The
            // handlers subscribe before AttachReadiness, so on DocumentLoaded the page and fit are
            // applied first, then the countdown restarts, then readiness completes.
            BaseControl.DocumentLoaded += new PdfDocumentView.DocumentLoadedEventHandler(OnBaseControlDocumentLoaded);

            // Each of these events restarts the idle countdown, because SwitchToBitmap cancels the
            // previous wait. The snapshot therefore comes 61 seconds after the last such event.
            BaseControl.LostFocus += (s, e) => { SwitchToBitmap(); };
            BaseControl.PreviewMouseWheel += (s, e) => { SwitchToBitmap(); };
            BaseControl.ZoomChanged += (s, e) => { SwitchToBitmap(); };
            BaseControl.DocumentLoaded += (s, e) => { SwitchToBitmap(); };

            // A non-interactive viewer ignores the mouse, and only an interactive control gets the
            // idle-image handlers that bring the live viewer back on click or focus.
            BaseControl.IsHitTestVisible = IsInteractive;
            if (IsInteractive == true)
            {
                _idleBitmap.GotFocus += (s, e) => { SwitchToViewer(); BaseControl.Focus(); };
                _idleBitmap.PreviewMouseDown += (s, e) => { SwitchToViewer(); BaseControl.Focus(); };
            }
        }

        // --- document readiness / safe unload ---

        /// <summary>
        /// Returns a completion source that completes when the given PdfDocumentView raises
        /// DocumentLoaded.
        /// </summary>
        private TaskCompletionSource<bool> AttachReadiness(PdfDocumentView view)
        {
            // RunContinuationsAsynchronously keeps code that awaits this task, such as
            // SafeUnloadAsync, from running inline inside the DocumentLoaded event raise on the UI
            // thread.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            PdfDocumentView.DocumentLoadedEventHandler handler = null;
            // The handler removes itself, so it runs at most once per view. TrySetResult ignores a
            // second completion.
            handler = (s, e) =>
            {
                try { view.DocumentLoaded -= handler; } catch { }
                tcs.TrySetResult(true);
            };
            // LoadDocumentAsync calls this before Load, so a DocumentLoaded raised during Load is
            // not missed.
            view.DocumentLoaded += handler;
            return tcs;
        }

        /// <summary>
        /// Unloads the viewer in the background: waits (bounded) until the view is ready, then
        /// calls Unload on the dispatcher thread. Returns to the caller immediately.
        /// </summary>
        private void SafeUnload(PdfDocumentView view, Task ready, bool dispose)
        {
            // Callers do not wait for the teardown. SafeUnloadAsync logs its own errors instead of
            // leaving them in the discarded task.
            _ = SafeUnloadAsync(view, ready, dispose);
        }

        private async Task SafeUnloadAsync(PdfDocumentView view, Task ready, bool dispose)
        {
            if (view == null) return;

            try
            {
                // Wait at most 15 seconds for the view to become ready.
                if (ready != null && !ready.IsCompleted)
                {
                    // WhenAny does not throw when ready faults. When the view never loads, the
                    // unload goes ahead after 15000 ms. ConfigureAwait(false) may leave the method
                    // on a pool thread, so the next step goes back to the dispatcher.
                    await Task.WhenAny(ready, Task.Delay(15000)).ConfigureAwait(false);
                }
            }
            catch { }

            try
            {
                // Unload runs on the application's dispatcher, the UI thread that owns the view.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // dispose is true only from OnUnloaded. Swaps and idle teardowns pass false.
                    try { view.Unload(dispose); }
                    catch (Exception ex) { Log.Error(ex); }
                });
            }
            catch (Exception ex) { Log.Error(ex); }
        }

        // --- loading ---

        protected override async Task UpdateResourceOverrideAsync(Resource resource)
        {
            if (resource == null) return;

            // A Base64 document takes precedence over the resource binding.
            if (!string.IsNullOrWhiteSpace(AssignedBase64Document))
                return;

            // No request number is taken here, so a request queued earlier can still load while
            // this one waits for visibility.
            if (!IsVisible)
            {
                // Defer: load once the control is visible again.
                _loadDeferred = true;
                return;
            }

            // Newer requests supersede older ones.
            int myRequest = Interlocked.Increment(ref _updateRequestId);

            // Serialize loads with other pdf updates.
            await _updateLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (myRequest != Volatile.Read(ref _updateRequestId))
                    return;

                _loadDeferred = false;

                // The read runs while the lock is held, so a slow read delays every other load and
                // the non-interactive teardown.
                var bytes = await resource.GetByteArrayAsync().ConfigureAwait(false);

                // Drop the result if a newer request arrived during the read.
                if (myRequest != Volatile.Read(ref _updateRequestId))
                    return;

                // The lock is held until the new view is created and Load has returned on the
                // dispatcher. If this throws, the finally below still releases the lock.
                await LoadDocumentAsync(bytes);
            }
            finally
            {
                _updateLock.Release();
            }
        }

        /// <summary>
        /// Loads a pdf given as an in-memory Base64 string, using the same viewer path as resources.
        /// </summary>
        private async Task LoadBase64DocumentAsync(string base64)
        {
            // An empty or undecodable string means no load. ConvertFromBase64 has already logged
            // the decode error.
            var bytes = ConvertFromBase64(base64);
            if (bytes == null || bytes.Length == 0)
                return;

            // When the load is deferred, ResumeDeferredLoad reads AssignedBase64Document and
            // decodes it again, so the bytes decoded here are not kept.
            if (!IsVisible)
            {
                // Defer instead of dropping the document.
                _loadDeferred = true;
                return;
            }

            // Same supersede guard as UpdateResourceOverrideAsync.
            int myRequest = Interlocked.Increment(ref _updateRequestId);

            // Serialize with concurrent pdf updates.
            await _updateLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (myRequest != Volatile.Read(ref _updateRequestId))
                    return;

                _loadDeferred = false;
                await LoadDocumentAsync(bytes);
            }
            finally
            {
                _updateLock.Release();
            }
        }

        /// <summary>
        /// Decode a Base64 payload, stripping an optional data-URL prefix ("data:application/pdf;base64,").
        /// Returns null when the input is not valid Base64.
        /// </summary>
        private static byte[] ConvertFromBase64(string base64)
        {
            if (string.IsNullOrWhiteSpace(base64))
                return null;

            try
            {
                // Everything up to and including the first comma is dropped, so
                // "data:application/pdf;base64,AAAA" becomes "AAAA". The Base64 alphabet has no
                // comma, so a bare payload passes through unchanged.
                var comma = base64.IndexOf(',');
                if (comma >= 0)
                    base64 = base64.Substring(comma + 1);
                // Trim removes only leading and trailing whitespace. A FormatException lands in
                // the catch below and yields null.
                return Convert.FromBase64String(base64.Trim());
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        private async Task LoadDocumentAsync(byte[] bytes)
        {
            // With no grid, meaning the template is not applied or the part is missing, the call
            // quietly does nothing.
            if (_baseControlGrid == null)
                return;

            // The viewer is created and swapped on the dispatcher thread that owns this control.
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                // The document is parsed on the UI thread. A parse exception propagates to the
                // awaiting load method, whose finally still releases _updateLock.
                var pdfDocument = new PdfLoadedDocument(bytes);
                if (BaseControl != null)
                {
                    var oldView = BaseControl;
                    // The readiness task of the old view is captured before _viewReadyTcs is
                    // replaced below, so the old view is unloaded only after its own
                    // DocumentLoaded.
                    var oldReady = _viewReadyTcs?.Task;

                    // detach from the logical tree first; async teardown is separate
                    oldView.DocumentLoaded -= new PdfDocumentView.DocumentLoadedEventHandler(OnBaseControlDocumentLoaded);
                    _baseControlGrid.Children.Remove(oldView);

                    SafeUnload(oldView, oldReady, false);

                    // Layout and appearance are copied from the old view so the swap looks the
                    // same. Only ShowScrollbar comes from IsInteractive.
                    BaseControl = new PdfDocumentView()
                    {
                        HorizontalAlignment = oldView.HorizontalAlignment,
                        VerticalAlignment = oldView.VerticalAlignment,
                        Background = oldView.Background,
                        Padding = oldView.Padding,
                        ZoomMode = oldView.ZoomMode,
                        ShowScrollbar = IsInteractive,
                        BorderBrush = oldView.BorderBrush,
                        BorderThickness = oldView.BorderThickness
                    };
                    // Every swap resets Page to 1. When Page is already 1 no change callback
                    // fires, but OnBaseControlDocumentLoaded calls UpdatePage(Page) anyway.
                    Page = 1;
                }
                else
                {
                    // The first viewer takes this control's own brush, padding and border instead
                    // of copying from a previous view.
                    BaseControl = new PdfDocumentView()
                    {
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                        Background = Background,
                        Padding = Padding,
                        BorderBrush = BorderBrush,
                        BorderThickness = BorderThickness,
                        ShowScrollbar = IsInteractive
                    };
                }
                SetUpViewer();
                Grid.SetColumn(BaseControl, 0);
                _baseControlGrid.Children.Add(BaseControl);

                // Track readiness before Load.
                _viewReadyTcs = AttachReadiness(BaseControl);

                BaseControl.Load(pdfDocument);

                // PageCount is read once after Load and is not refreshed by later events.
                PageCount = BaseControl.PageCount;
                // The bytes are stored for both sources, so the Base64Document getter returns
                // whichever pdf is on screen.
                _documentBytes = bytes;
                if (_idleBitmap != null)
                    _idleBitmap.Visibility = Visibility.Hidden;

                BaseControl.Visibility = Visibility.Visible;
            });
        }

        [MoonSharpVisible(true)]
        public void ShowNextPage()
        {
            // Page is read and written on the dispatcher. Example: with PageCount 5, Page 5
            // becomes 1. With PageCount 0, any Page of 0 or more becomes 1.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Page >= PageCount)
                {
                    Page = 1;
                }
                else
                {
                    Page += 1;
                }
            }));
        }

        [MoonSharpVisible(true)]
        public void ShowPreviousPage()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Example: with PageCount 5, Page 1 becomes 5. With PageCount 0, Page becomes 0,
                // and UpdatePage then shows the first page.
                if (Page <= 1)
                {
                    Page = PageCount;
                }
                else
                {
                    Page -= 1;
                }
            }));
        }

        protected virtual void UpdatePage(int page)
        {
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                if (BaseControl != null)
                {
                    var pageCount = BaseControl.PageCount;

                    // Example: page 0 becomes 1, and page 9 with 5 pages becomes 5, which is index
                    // 4. When pageCount is 0 there is no upper clamp.
                    var selectedPage = (page < 1) ? 1 : page;
                    if (pageCount > 0 && selectedPage > pageCount)
                        selectedPage = pageCount;

                    // The viewer API is zero-based, while Page is one-based.
                    BaseControl.GoToPageAtIndex(selectedPage - 1);
                }
            }));
        }

        /// <summary>
        /// The view is disposed, since this control left the tree. Any exception is only logged.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (BaseControl != null)
                {
                    var oldView = BaseControl;
                    _baseControlGrid.Children.Remove(oldView);
                    SafeUnload(oldView, _viewReadyTcs?.Task, true);
                }
            }
            catch (Exception ex) { Log.Error(ex); }
        }

        /// <summary>
        /// This runs for each view that LoadDocumentAsync creates. It applies the current Page and
        /// FitToScreen to that view.
        /// </summary>
        private void OnBaseControlDocumentLoaded(object sender, EventArgs e)
        {
            try
            {
                UpdatePage(Page);
                FitControlToScreen(FitToScreen);
                // IsTabStop false takes the viewer out of keyboard tab navigation.
                BaseControl.IsTabStop = false;
            }
            catch (Exception ex) { Log.Error(ex); }
        }

        private void FitControlToScreen(string mode)
        {
            switch (mode)
            {
                case "FitHeight":
                    // "FitHeight" has no zoom mode of its own and maps to FitPage.
                    BaseControl.ZoomMode = ZoomMode.FitPage;
                    break;

                case nameof(ZoomMode.FitWidth):
                    BaseControl.ZoomMode = ZoomMode.FitWidth;
                    break;

                default:
                    BaseControl.ZoomMode = ZoomMode.Default;
                    BaseControl.ZoomTo(Zoom);
                    break;
            }
            // UpdateLayout forces a layout pass so the new zoom is measured right away.
            BaseControl.UpdateLayout();
        }

        /// <summary>
        /// This method is async void, so every exception is caught below. TaskCanceledException
        /// simply means a newer countdown took over.
        /// </summary>
        private async void SwitchToBitmap()
        {
            // Cancelling the previous source ends any earlier countdown, so only this call can go
            // on to take the snapshot.
            _cts.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            try
            {
                await Task.Delay(60 * 1000, token);  // wait for update
                // The checks are repeated after each wait because the viewer or parts may have
                // changed while waiting.
                if (BaseControl == null || _shadow == null || _idleBitmap == null || _baseControlGrid == null)
                {
                    return;
                }

                BaseControl.ShowScrollbar = false;

                // Hiding the scrollbar first and waiting a second keeps it out of the rendered
                // snapshot.
                await Task.Delay(1000, token);       // visibility of page number 
                if (BaseControl == null || _shadow == null || _idleBitmap == null || _baseControlGrid == null)
                {
                    return;
                }

                // The snapshot is taken at 96 DPI, using this control's size in device-independent
                // pixels. A zero-size control keeps the previous Source.
                if (this.ActualWidth > 0 && this.ActualHeight > 0)
                {
                    var rtb = new RenderTargetBitmap(
                        (int)this.ActualWidth, (int)this.ActualHeight,
                        96, 96, System.Windows.Media.PixelFormats.Pbgra32);

                    rtb.Render(_shadow);
                    _idleBitmap.Source = rtb;
                }

                BaseControl.Visibility = Visibility.Hidden;

                // A non-interactive viewer is unloaded while the snapshot is shown.
                if (!IsInteractive)
                {
                    // Serialize the teardown with pdf loads in progress.
                    await _updateLock.WaitAsync(token).ConfigureAwait(true);
                    try
                    {
                        if (BaseControl != null && _baseControlGrid != null)
                        {
                            var oldView = BaseControl;
                            _baseControlGrid.Children.Remove(oldView);
                            // BaseControl still refers to the detached view. SwitchToViewer sees
                            // it hidden and reloads the document for a non-interactive control.
                            SafeUnload(oldView, _viewReadyTcs?.Task, false);
                        }
                    }
                    finally
                    {
                        _updateLock.Release();
                    }
                }

                _idleBitmap.Visibility = Visibility.Visible;
            }
            catch (TaskCanceledException) { }
            catch (Exception ex) { Log.Error(ex); }
        }

        private void SwitchToViewer()
        {
            // Nothing to do when the viewer is already visible.
            if (BaseControl != null && BaseControl.Visibility == Visibility.Visible)
                return;

            // Non-interactive viewers are detached while idle, so their content must be reloaded.
            // An interactive viewer is still in the grid and is simply shown again.
            if (!IsInteractive)
            {
                // Reload the document: from Base64 if set, otherwise from the resource.
                var b64 = AssignedBase64Document;
                if (!string.IsNullOrWhiteSpace(b64))
                {
                    _ = LoadBase64DocumentAsync(b64);
                }
                else
                {
                    var resource = RuntimePage.Current.ViewerEngine.ResourceManager.GetResourceByID(ResourceID);
                    _ = UpdateResourceOverrideAsync(resource);
                }
            }
            _idleBitmap.Visibility = Visibility.Hidden;

            // When a load was started above, it creates and shows the viewer itself.
            if (BaseControl == null)
            {
                // No viewer yet; the pending load creates it.
                return;
            }

            BaseControl.Visibility = Visibility.Visible;
            BaseControl.ShowScrollbar = IsInteractive;
        }

        protected override void SignalOverride()
        {
            base.SignalOverride();
            // A load deferred earlier, including one flagged by SignalEndOverride, starts again
            // here.
            if (_loadDeferred)
                ResumeDeferredLoad();
        }

        private void ResumeDeferredLoad()
        {
            // Without the grid no load can run, so the deferred flag stays set.
            if (_baseControlGrid == null) return;

            // A Base64 document takes precedence just like on the initial load.
            var b64 = AssignedBase64Document;
            if (!string.IsNullOrWhiteSpace(b64))
            {
                _ = LoadBase64DocumentAsync(b64);
                return;
            }

            if (ResourceID == null) return;
            var resource = RuntimePage.Current.ViewerEngine.ResourceManager.GetResourceByID(ResourceID);
            if (resource != null)
                _ = UpdateResourceOverrideAsync(resource);
        }

        protected override void SignalEndOverride()
        {
            base.SignalEndOverride();

            // The whole teardown is skipped when any part or the viewer is missing. In that case
            // _loadDeferred is not set either.
            if (BaseControl == null || _shadow == null || _idleBitmap == null || _baseControlGrid == null)
            {
                return;
            }

            // This stops a pending SwitchToBitmap from running on top of the teardown below.
            _cts.Cancel();

            try
            {
                // An existing snapshot is kept. A new one is rendered only when none exists and
                // the control has a size.
                if (_idleBitmap.Source == null
                    && this.ActualWidth > 0 && this.ActualHeight > 0)
                {
                    BaseControl.ShowScrollbar = false;

                    var rtb = new RenderTargetBitmap(
                        (int)this.ActualWidth, (int)this.ActualHeight,
                        96, 96, System.Windows.Media.PixelFormats.Pbgra32);

                    rtb.Render(_shadow);
                    _idleBitmap.Source = rtb;
                }

                _idleBitmap.Visibility = Visibility.Visible;
                BaseControl.Visibility = Visibility.Hidden;

                // Unload the viewer while the snapshot is shown.
                var oldView = BaseControl;
                _baseControlGrid.Children.Remove(oldView);
                SafeUnload(oldView, _viewReadyTcs?.Task, false);
            }
            catch (Exception ex) { Log.Error(ex); }

            // Reload the document when signaled again.
            _loadDeferred = true;
        }
    }
}
