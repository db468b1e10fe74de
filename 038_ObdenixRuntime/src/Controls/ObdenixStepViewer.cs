using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CefSharp;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// 3D viewer control for STEP parts data.
    ///
    /// The control reads the binary STEP data from the bound packaged resource and hands it to the
    /// viewer page (StepViewer.html), which loads the STEP body, triangulates it and lists the
    /// individual parts.
    ///
    /// <see cref="Source"/> is an optional, one-way filled list of every found part (an
    /// <see cref="ObjectElementCollection"/> of <see cref="ObjectElement"/> rows), with one row per
    /// part in list order. When any of the ColumnName* properties below is set, the control
    /// fills the collection with columns named by those properties:
    ///
    /// ColumnNameName:    STRING with the visible part name.
    ///
    /// ColumnNameGroup:   STRING with the STEP assembly path of the part:
    ///                    `Assembly / SubAssembly`
    ///
    /// ColumnNameVisible: BOOL that sets the visibility of a part:
    ///                    `true` - the part is visible
    ///                    `false` - the part is hidden
    ///
    /// ColumnNameActive:  BOOL that sets the "active" state of a part. Only
    ///                    one part can hold the state at the same time:
    ///                    `true` - part is active
    ///                    `false` - part is not active
    ///
    /// A part and the matching list row are linked by an index: the row's position in the list,
    /// 1-based. Index 0 is reserved for the whole model.
    /// </summary>
    public class ObdenixStepViewer : BrowserBasedObdenixControl<ObdenixChromiumWebBrowser>, IResourceItem
    {
        internal const string ViewerUrl = "pbasset://stepviewer/StepViewer.html";

        private const int SnapshotPollCount = 600;   // 60 s at 100 ms
        private const int SnapshotPollInterval = 100;
        private static readonly TimeSpan TessellationTimeout = TimeSpan.FromMinutes(15);

        private Image _idleBitmap;
        private bool _pageLoaded;
        private bool _snapshotDone;

        #region ResourceID

        /// <summary>
        /// ID of the packaged resource holding the STEP data.
        /// Not meant to be read or changed by designer users.
        /// </summary>
        public string ResourceID
        {
            get { return (string)GetValue(ResourceIDProperty); }
            set { SetValue(ResourceIDProperty, value); }
        }

        public static readonly DependencyProperty ResourceIDProperty = DependencyProperty.Register(
            nameof(ResourceID),
            typeof(string),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(string.Empty, OnResourceIDPropertyChanged));

        private static void OnResourceIDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixStepViewer)d;
            // Callbacks move from the old ID to the new one before the model is pushed, so
            // resource updates always reach the model being shown.
            control.RegisterForResourceUpdates(e.OldValue as string, e.NewValue as string);
            control.PushModelAsync();
        }

        private void RegisterForResourceUpdates(string oldResourceId, string newResourceId)
        {
            try
            {
                var rm = RuntimePage.Current?.ViewerEngine?.ResourceManager;
                if (rm == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(oldResourceId))
                {
                    rm.UnregisterItemForCallback(oldResourceId, this);
                }

                if (!string.IsNullOrEmpty(newResourceId))
                {
                    rm.RegisterItemForCallback(newResourceId, this);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public bool HasResourceIDChanged()
        {
            return false;
        }

        public Task UpdateResourceAsync(Resource resource)
        {
            // The resource manager can call this from outside the UI thread, and the push touches
            // the browser and the dependency properties.
            return Dispatcher.RunAsync(async () =>
            {
                await PushModelAsync();
            });
        }

        #endregion

        #region ModelSource

        public string ModelSource
        {
            get { return (string)GetValue(ModelSourceProperty); }
            set { SetValue(ModelSourceProperty, value); }
        }

        // the value is the name of a model file inside the board; it is resolved to the
        // packaged resource and its ID is set as ResourceID
        public static readonly DependencyProperty ModelSourceProperty = DependencyProperty.Register(
            nameof(ModelSource),
            typeof(string),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(string.Empty, OnModelSourcePropertyChanged));

        private static void OnModelSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixStepViewer)d).ApplyModelSource(e.NewValue as string);
        }

        private void ApplyModelSource(string modelSource)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(modelSource))
                {
                    return;
                }

                var rm = RuntimePage.Current?.ViewerEngine?.ResourceManager;
                if (rm == null)
                {
                    return;
                }

                // packaged resources are keyed by their pbmx data scheme URI
                var source = UriSchemeHelper.CreatePbmxDataSchemeUri(modelSource)?.ToString();
                var resource = source == null
                    ? null
                    : rm.GetResourceBySource(source, true);
                if (resource == null)
                {
                    Log.Error($"No packaged model named '{modelSource}' for control '{ID}'; the model file has to be part of the board.");
                    return;
                }

                // Setting ResourceID runs OnResourceIDPropertyChanged, which registers for updates
                // and pushes the model.
                ResourceID = resource.ID;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        #endregion

        #region Interactive / ActiveColor / Background / FullPower

        /// <summary>
        /// <c>true</c> if the user can rotate, pan and zoom the 3D view and click parts.
        /// With <c>false</c> the control shows a static image of the first rendered frame instead
        /// to save resources (the frame is taken after the model has rendered once; if it has not
        /// rendered within 60 seconds the control keeps the live viewer).
        /// Defaults to <c>true</c>.
        /// </summary>
        public bool Interactive
        {
            get { return (bool)GetValue(InteractiveProperty); }
            set { SetValue(InteractiveProperty, value); }
        }

        public static readonly DependencyProperty InteractiveProperty = DependencyProperty.Register(
            nameof(Interactive),
            typeof(bool),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(true));

        /// <summary>
        /// ARGB color (e.g. <c>#FF00FF78</c>) that parts fill in when they are selected.
        /// </summary>
        public string ActiveColor
        {
            get { return (string)GetValue(ActiveColorProperty); }
            set { SetValue(ActiveColorProperty, value); }
        }

        public static readonly DependencyProperty ActiveColorProperty = DependencyProperty.Register(
            nameof(ActiveColor),
            typeof(string),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(string.Empty, OnActiveColorPropertyChanged));

        private static void OnActiveColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixStepViewer)d).PushActiveColor();
        }

        /// <summary>
        /// Passed on to the browser. When <c>true</c>, the browser is told when the control gets
        /// hidden and is rebuilt when the control becomes visible again.
        /// </summary>
        public bool FullPower
        {
            get { return (bool)GetValue(FullPowerProperty); }
            set { SetValue(FullPowerProperty, value); }
        }

        public static readonly DependencyProperty FullPowerProperty = DependencyProperty.Register(
            nameof(FullPower),
            typeof(bool),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(false));

        #endregion

        private bool _hasBeenHidden;
        private IReadOnlyList<StepMeshPart> _parts = new StepMeshPart[0];

        public ObdenixStepViewer()
        {
            DefaultStyleKey = typeof(ObdenixStepViewer);
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!FullPower)
            {
                return;
            }

            // Hiding only pauses the browser. Rebuilding happens when the control is shown again,
            // and only after it has been hidden at least once and the template exists.
            if (!(bool)e.NewValue)
            {
                _hasBeenHidden = true;
                if (BaseControl != null && BaseControl.IsBrowserInitialized)
                {
                    BaseControl.GetBrowser()?.GetHost()?.WasHidden(true);
                }
                return;
            }

            if (_hasBeenHidden && TemplateApplied)
            {
                // A rebuilt browser loads the page again. Both flags are cleared so the model,
                // settings and still frame are pushed again for the new page.
                _pageLoaded = false;
                _snapshotDone = false;
                BaseControl?.RebuildHwndBrowser();
            }
        }

        #region Template

        protected override void InitializeTemplate()
        {
            try
            {
                base.InitializeTemplate();
                _idleBitmap = GetTemplateChild("IdleBitmap") as Image;

                BaseControl.FullPower = FullPower;
                BaseControl.EnsureBrowserCreated();
                // The browser window is shown only while the control is signalled; SignalOverride
                // and SignalEndOverride toggle it afterwards.
                BaseControl.SetHwndVisible(IsSignaled);

                BaseControl.RequestHandler = new ObdenixWebViewRequestHandler();
                BaseControl.LoadingStateChanged += OnBaseControlLoadingStateChanged;
                BaseControl.Address = ViewerUrl;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void OnBaseControlLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // The handler acts once per page load. _pageLoaded is cleared again only when the
            // browser is rebuilt after being hidden, so later loading-state events do not push the
            // model twice.
            if (e.IsLoading || _pageLoaded)
            {
                return;
            }

            _pageLoaded = true;

            Dispatcher.BeginInvoke((Action)(async () =>
            {
                // The model is pushed first, and the background and colour after it. All three
                // push helpers return early until _pageLoaded is true, which is why the flag is
                // set before this callback is queued.
                await PushModelAsync();
                PushBackground();
                PushActiveColor();

                // a non-interactive control is frozen to a still frame once
                if (!Interactive && !_snapshotDone)
                {
                    _snapshotDone = true;
                    await CaptureAndFreezeAsync();
                }
            }));
        }

        private void PushActiveColor()
        {
            if (!_pageLoaded || BaseControl == null || BaseControl.IsDisposed)
            {
                return;
            }

            // A null colour is sent as an empty string.
            BaseControl.EvaluateScriptAsync("pbSetActiveColor", new object[] { ActiveColor ?? string.Empty });
        }

        #endregion

        #region Parts (DataGrid-style list)

        /// <summary>
        /// An optional, DataGrid-style, one-way filled <see cref="IEnumerable"/> that contains information about available parts.
        /// </summary>
        public IEnumerable Source
        {
            get { return (IEnumerable)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source),
            typeof(IEnumerable),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(null, OnSourcePropertyChanged));

        /// <summary>
        /// Name of the STRING column for the visible part name. See <see cref="ColumnNameActive"/>.
        /// </summary>
        public string ColumnNameName
        {
            get { return (string)GetValue(ColumnNameNameProperty); }
            set { SetValue(ColumnNameNameProperty, value); }
        }

        public static readonly DependencyProperty ColumnNameNameProperty = DependencyProperty.Register(
            nameof(ColumnNameName),
            typeof(string),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Name of the STRING column for the STEP assembly path of the part,
        /// e.g. <c>Assembly / SubAssembly</c>. See <see cref="ColumnNameActive"/>.
        /// </summary>
        public string ColumnNameGroup
        {
            get { return (string)GetValue(ColumnNameGroupProperty); }
            set { SetValue(ColumnNameGroupProperty, value); }
        }

        public static readonly DependencyProperty ColumnNameGroupProperty = DependencyProperty.Register(
            nameof(ColumnNameGroup),
            typeof(string),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Name of the BOOL column that sets the visibility of a part. Changing the value shows
        /// or hides the part. See <see cref="ColumnNameActive"/>.
        /// </summary>
        public string ColumnNameVisible
        {
            get { return (string)GetValue(ColumnNameVisibleProperty); }
            set { SetValue(ColumnNameVisibleProperty, value); }
        }

        public static readonly DependencyProperty ColumnNameVisibleProperty = DependencyProperty.Register(
            nameof(ColumnNameVisible),
            typeof(string),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Name of the BOOL column that sets the "active" state of a part.
        /// Only one part can be active at the same time.
        ///
        /// The position of a row in <see cref="Source"/> identifies the matching part.
        /// </summary>
        public string ColumnNameActive
        {
            get { return (string)GetValue(ColumnNameActiveProperty); }
            set { SetValue(ColumnNameActiveProperty, value); }
        }

        public static readonly DependencyProperty ColumnNameActiveProperty = DependencyProperty.Register(
            nameof(ColumnNameActive),
            typeof(string),
            typeof(ObdenixStepViewer),
            new PropertyMetadata(string.Empty));

        private ObjectElementCollection _boundRows;
        private bool _isFillingList;  // guards the one-way model -> UI direction against the row PropertyChanged handler

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixStepViewer)d).OnSourceChanged(e.NewValue);
        }

        private void OnSourceChanged(object newValue)
        {
            DetachRows();

            _boundRows = newValue as ObjectElementCollection;
            if (_boundRows != null)
            {
                FillList();
            }
        }

        private void DetachRows()
        {
            if (_boundRows == null)
            {
                return;
            }

            foreach (ObjectElement row in _boundRows)
            {
                row.PropertyChanged -= OnRowPropertyChanged;
            }
            _boundRows = null;
        }

        /// <summary>
        /// Fills the <see cref="Source"/> collection with one row per part.
        /// One-way: model -> UI only; the collection gets rebuilt from the ground up each time.
        /// </summary>
        private void FillList()
        {
            // With no parts yet, the rows already bound are left as they are. ClearList is the
            // path that empties the list when there is no model.
            if (_boundRows == null || _parts.Count == 0)
            {
                return;
            }

            try
            {
                // This is set before any row is touched so that Clear, Add and the handler
                // re-attach cannot reach OnRowPropertyChanged and send values back to the viewer.
                // It is reset in finally, so the flag is cleared even if filling throws.
                _isFillingList = true;

                // detach the handlers before rebuilding the collection
                foreach (ObjectElement row in _boundRows)
                {
                    row.PropertyChanged -= OnRowPropertyChanged;
                }

                // Notifications are held back while the collection is cleared and refilled, so
                // bindings see one change instead of one per row.
                using (_boundRows.BeginDisableNotifications(true))
                {
                    _boundRows.Clear();
                    foreach (StepMeshPart part in _parts)
                    {
                        var row = new ObjectElement();
                        if (!ColumnNameName.IsNullOrEmpty())
                        {
                            row.Add(new StringElement { Name = ColumnNameName, Value = part.Name });
                        }
                        if (!ColumnNameGroup.IsNullOrEmpty())
                        {
                            row.Add(new StringElement { Name = ColumnNameGroup, Value = part.Group });
                        }
                        if (!ColumnNameVisible.IsNullOrEmpty())
                        {
                            // every part starts out visible and not active
                            row.Add(new BooleanElement { Name = ColumnNameVisible, Value = true });
                        }
                        if (!ColumnNameActive.IsNullOrEmpty())
                        {
                            row.Add(new BooleanElement { Name = ColumnNameActive, Value = false });
                        }
                        _boundRows.Add(row);
                    }
                }

                // rows are 0-based (_boundRows[0] is the first part), part indices are 1-based
                // (index 1 is the first part) and index 0 stays reserved for the model -- the
                // handler below converts between the two
                foreach (ObjectElement row in _boundRows)
                {
                    row.PropertyChanged += OnRowPropertyChanged;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                _isFillingList = false;
            }
        }

        // UI -> viewer direction of the visible/active columns: the user edited a row and the
        // change gets applied to the part at that position. pbSetPartVisible / pbSetActivePart
        // take the part INDEX, and index 0 is reserved for the whole model -- a part never has
        // that index, no matter its position in _boundRows.
        private void OnRowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isFillingList || _boundRows == null || !(sender is ObjectElement row))
            {
                return;
            }

            try
            {
                // Positions only line up with parts while the list holds exactly one row per part.
                // When rows were added or removed outside FillList, the position no longer
                // identifies a part, so the list is rebuilt from _parts instead.
                if (_boundRows.Count != _parts.Count)
                {
                    Log.Warning($"STEP parts list of control '{ID}' holds {_boundRows.Count} rows for {_parts.Count} parts; refilling it instead of applying the change.");
                    FillList();
                    return;
                }

                var rowIndex = _boundRows.IndexOf(row);
                if (rowIndex < 0)
                {
                    return;
                }

                // A row at position 0 maps to part index 1, so for example the third row (rowIndex
                // 2) drives part 3. Passing rowIndex unchanged would aim the first row at the
                // whole model and shift every other row onto its neighbour.
                var partIndex = rowIndex + 1; // rows are 0-based, part indices 1-based, 0 = model

                if (!ColumnNameVisible.IsNullOrEmpty() && e.PropertyName == ColumnNameVisible)
                {
                    RunInViewer("pbSetPartVisible", partIndex, ReadBool(row, ColumnNameVisible));
                }

                if (!ColumnNameActive.IsNullOrEmpty() && e.PropertyName == ColumnNameActive)
                {
                    ApplyActiveRow(row, partIndex);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        // at most one row holds the active state
        private void ApplyActiveRow(ObjectElement row, int partIndex)
        {
            if (ReadBool(row, ColumnNameActive))
            {
                // Other active rows are cleared before the viewer call. Each SetBool raises
                // PropertyChanged again, and that re-entry lands in the else branch.
                // FindActivePartIndex then still sees this row as active, so the viewer is not
                // reset to the model view in between.
                ClearActiveExcept(row);
                RunInViewer("pbSetActivePart", partIndex);
                return;
            }

            // After a row is switched off, the viewer is set to whichever row is still active.
            // When none is left, FindActivePartIndex returns 0, which selects the whole model.
            RunInViewer("pbSetActivePart", FindActivePartIndex()); // deactivate what is left
        }

        private void ClearActiveExcept(ObjectElement keep)
        {
            foreach (ObjectElement other in _boundRows)
            {
                if (!ReferenceEquals(other, keep) && ReadBool(other, ColumnNameActive))
                {
                    SetBool(other, ColumnNameActive, false);
                }
            }
        }

        // 1-based index of the first active row, 0 for the model view when none is active
        private int FindActivePartIndex()
        {
            for (var i = 0; i < _boundRows.Count; i++)
            {
                if (ReadBool(_boundRows[i], ColumnNameActive))
                {
                    return i + 1;
                }
            }
            return 0;
        }

        private static bool ReadBool(ObjectElement row, string columnName)
        {
            var element = row[columnName];
            // A missing column or a null value reads as false. Other values go through
            // Convert.ToBoolean, which throws on text it cannot parse. The callers catch that and
            // log it.
            return element?.Value != null && Convert.ToBoolean(element.Value);
        }

        private static void SetBool(ObjectElement row, string columnName, bool value)
        {
            // This does nothing when the row has no such column.
            row[columnName]?.SetValue(value);
        }

        private void RunInViewer(string method, params object[] args)
        {
            try
            {
                if (!_pageLoaded || BaseControl == null || BaseControl.IsDisposed)
                {
                    return;
                }
                BaseControl.EvaluateScriptAsync(method, args);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        #endregion

        #region Rendering settings

        private void PushBackground()
        {
            if (!_pageLoaded || BaseControl.IsDisposed)
            {
                return;
            }

            BaseControl.EvaluateScriptAsync("pbSetBackground", new object[] { ToCssColor(Background) });
        }

        // a solid, non-transparent brush maps to its CSS color, anything else to "transparent"
        private static string ToCssColor(Brush brush)
        {
            if (brush is SolidColorBrush solid && solid.Color.A > 0)
            {
                // Only RGB is emitted and alpha is dropped, so a half-transparent brush such as
                // #80FF0000 becomes "#FF0000". A brush with alpha 0, or any non-solid brush,
                // becomes "transparent".
                return $"#{solid.Color.R:X2}{solid.Color.G:X2}{solid.Color.B:X2}";
            }
            return "transparent";
        }

        #endregion

        #region Model loading

        /// <summary>
        /// Returns the folder the current page's resources are extracted into,
        /// or null when it cannot be determined.
        /// </summary>
        private static string GetPackageFolderPath()
        {
            var obdenixId = RuntimePage.Current?.ViewerEngine?.ObdenixID;
            if (!string.IsNullOrEmpty(obdenixId))
            {
                return FolderHelper.GetObdenixFolder(obdenixId)?.FullName;
            }
            return null;
        }

        private async Task PushModelAsync()
        {
            try
            {
                if (!_pageLoaded || BaseControl.IsDisposed)
                {
                    return;
                }

                // the parts list is read fresh for every model that is pushed
                _parts = new StepMeshPart[0];

                var resource = RuntimePage.Current?.ViewerEngine?.ResourceManager?.GetResourceByID(ResourceID);
                if (resource == null)
                {
                    // When no resource exists for ResourceID, the viewer is cleared and the bound
                    // rows are emptied, so both show nothing.
                    BaseControl.EvaluateScriptAsync("pbClear");
                    ClearList();
                    return;
                }

                // a cached mesh is handed to the viewer directly, together with its parts list
                var packageFolderPath = GetPackageFolderPath();
                var cacheFilePath = StepMeshCacheHelper.GetFilePath(packageFolderPath, ResourceID);
                byte[] cache = null;
                // On a cache hit the STEP bytes are never read or tessellated. The parts list
                // comes from the cache if it holds one; if it does not, the rows stay as they were
                // and _parts stays empty.
                if (StepMeshCacheHelper.TryRead(cacheFilePath, null, out cache))
                {
                    IReadOnlyList<StepMeshPart> parts = null;
                    if (StepMeshCacheHelper.TryReadParts(cache, out parts))
                    {
                        _parts = parts;
                        FillList();
                    }
                    BaseControl.EvaluateScriptAsync("pbLoadMeshBase64", Convert.ToBase64String(cache));
                    return;
                }

                // the STEP bytes are read into memory and handed to the viewer
                Stream stream = null;
                byte[] data;
                try
                {
                    stream = await resource.GetStreamDirectlyAsync();
                    using var memoryStream = new MemoryStream();
                    await stream.CopyToAsync(memoryStream);
                    data = memoryStream.ToArray();
                }
                finally
                {
                    stream?.Dispose();
                }

                // The await above can outlast the browser (for example after Unloaded or a
                // freeze), so disposal is checked again before the script call.
                if (BaseControl.IsDisposed)
                {
                    return;
                }

                // pbStageStep only hands the data over. Parts are read only after
                // pbFlushStagedStep has finished tessellating, within TessellationTimeout (15
                // minutes).
                var load = (await BaseControl.EvaluateScriptAsync("pbStageStep", Convert.ToBase64String(data), GetModelName(resource)))?.Success == true;
                if (!load || BaseControl.IsDisposed)
                {
                    return;
                }

                // The result of the promise gates the parts read. On timeout or failure the list
                // stays empty rather than half filled.
                var complete = (await BaseControl.EvaluateScriptAsPromiseAsync("return window.pbFlushStagedStep(false);", TessellationTimeout))?.Success == true;
                if (!complete || BaseControl.IsDisposed)
                {
                    return;
                }

                await ReadPartsFromViewerAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private async Task ReadPartsFromViewerAsync()
        {
            try
            {
                var response = await BaseControl.EvaluateScriptAsync("pbGetParts");
                if (response?.Success != true || !(response.Result is string json) || json.Length == 0)
                {
                    return;
                }

                var list = new List<StepMeshPart>();
                // Each JSON entry must carry index, name and path. A missing index makes the int
                // cast throw; that is caught below and leaves _parts empty.
                foreach (JToken token in JArray.Parse(json))
                {
                    list.Add(new StepMeshPart(
                        (int)token["index"],
                        (string)token["name"],
                        (string)token["path"]));
                }

                _parts = list;
                FillList();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void ClearList()
        {
            if (_boundRows == null || _boundRows.Count == 0)
            {
                return;
            }

            try
            {
                _isFillingList = true;
                foreach (ObjectElement row in _boundRows)
                {
                    row.PropertyChanged -= OnRowPropertyChanged;
                }

                using (_boundRows.BeginDisableNotifications(true))
                {
                    _boundRows.Clear();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                _isFillingList = false;
            }
        }

        private static string GetModelName(Resource resource)
        {
            if (!string.IsNullOrEmpty(resource.Name))
            {
                return resource.Name;
            }
            if (!string.IsNullOrEmpty(resource.Source))
            {
                return Path.GetFileName(resource.Source);
            }
            return "model";
        }

        #endregion

        #region Still frame / static mode

        /// <summary>
        /// Switches the control to its static display: the browser is disposed and the captured
        /// frame (PNG data URL) stays visible on top.
        /// </summary>
        private async Task CaptureAndFreezeAsync()
        {
            try
            {
                const int MaxWaitMs = SnapshotPollCount * SnapshotPollInterval;

                // the frame is captured after the model has actually rendered once
                var rendered = false;
                // Polls every SnapshotPollInterval (100 ms) up to MaxWaitMs = 600 × 100 = 60 000
                // ms, stopping early once the page reports a rendered frame.
                for (var waited = 0; waited < MaxWaitMs; waited += SnapshotPollInterval)
                {
                    // The browser can be disposed during a Task.Delay, and any script call after
                    // that would fail.
                    if (BaseControl.IsDisposed)
                    {
                        return;
                    }

                    var renderedResponse = await BaseControl.EvaluateScriptAsync("eval", "window.PB_RENDERED === true");
                    if (renderedResponse?.Success == true && renderedResponse.Result is bool done && done)
                    {
                        rendered = true;
                        break;
                    }

                    await Task.Delay(SnapshotPollInterval);
                }

                // without a rendered frame keep the live viewer instead of freezing an empty one
                if (!rendered)
                {
                    Log.Warning($"STEP model of control '{ID}' was not rendered within {MaxWaitMs / 1000} s; keeping the live viewer instead of freezing an empty snapshot.");
                    return;
                }

                var snapshotResponse = await BaseControl.EvaluateScriptAsync("pbCapturePng");
                if (snapshotResponse?.Success != true || !(snapshotResponse.Result is string dataUrl)
                    || !TryDecodeDataUrl(dataUrl, out var bitmap))
                {
                    return;
                }

                // The frame is shown before the browser is hidden and disposed, so the area is not
                // left empty in between. Without an IdleBitmap in the template the browser is
                // still disposed.
                if (_idleBitmap != null)
                {
                    _idleBitmap.Source = bitmap;
                    _idleBitmap.Visibility = Visibility.Visible;
                }

                // The handler is detached before Dispose so that a late loading event cannot push
                // to a disposed browser.
                BaseControl.LoadingStateChanged -= OnBaseControlLoadingStateChanged;
                BaseControl.Visibility = Visibility.Hidden;
                BaseControl.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private static bool TryDecodeDataUrl(string dataUrl, out BitmapImage bitmap)
        {
            bitmap = null;

            // Everything after the first comma is taken as base64, so a data URL such as
            // "data:image/png;base64,AAAA" decodes "AAAA". Text without a comma returns false; bad
            // base64 throws.
            var commaIndex = dataUrl?.IndexOf(',') ?? -1;
            if (commaIndex < 0)
            {
                return false;
            }

            var bytes = Convert.FromBase64String(dataUrl.Substring(commaIndex + 1));

            var image = new BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                // OnLoad reads the whole image during EndInit, so the stream can be disposed right
                // after. Freeze makes the bitmap usable from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();

            bitmap = image;
            return true;
        }

        #endregion

        protected override void SignalOverride()
        {
            BaseControl?.SetHwndVisible(true);
        }

        protected override void SignalEndOverride()
        {
            BaseControl?.SetHwndVisible(false);
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing null as the new ID only unregisters the current one.
                RegisterForResourceUpdates(ResourceID, null);
                DetachRows();
                // BaseControl is dereferenced here before the null-conditional Dispose. Any
                // exception from this point on is swallowed by the catch.
                BaseControl.LoadingStateChanged -= OnBaseControlLoadingStateChanged;
                BaseControl?.Dispose();
            }
            catch
            {
                // ignored
            }
        }
    }
}
