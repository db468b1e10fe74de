/*
 * Hosts a Chromium browser that shows a Power BI report or tile built from an HTML template
 * embedded in the assembly. Browser initialization and model changes call ChangeTileAsync, which
 * fetches an access token, fills the template's placeholders and loads the result. A one-slot
 * semaphore plus waitCount let one load run while at most one more waits. A report's load ends
 * with a browser console message containing "Report Loaded" or "Error". A tile's load ends on the
 * first timer tick. Either kind also ends when ChangeTileAsync loads nothing. InitReload picks the
 * release path and must run again whenever ReportId or TileId changes.
 */
using CefSharp.Wpf;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.PowerBI;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


namespace Obdenix.Designer.Controls
{
    class PowerBiTileItem : DesignerControl<ChromiumWebBrowser, PowerBiTileInfo>
    {
        /// <summary>
        /// Number of loads queued or in flight; ChangeTileAsync refuses a third, and each load is
        /// released by a console message or, for tiles, the timer, or by ChangeTileAsync when it
        /// loads nothing.
        /// </summary>
        private int waitCount;
        /// <summary>
        /// Three-second timer, created in InitializeTemplate; its tick ends a tile's load, because
        /// tile loads are not tracked through console messages.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer;

        /// <summary>
        /// Created on the first template initialization and reused; it is attached each time the
        /// template is initialized and detached in OnUnloaded.
        /// </summary>
        private Helpers.CefRasterScaleTracker _rasterScale;

        /// <summary>
        /// Made visible instead of loading when the browser has already been disposed, and hidden
        /// after a successful LoadHtml.
        /// </summary>
        protected Grid MessagePanel { get; set; }

        static PowerBiTileItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PowerBiTileItem), new FrameworkPropertyMetadata(typeof(PowerBiTileItem)));
        }

        public PowerBiTileItem() : this(new PowerBiTileInfo())
        {
        }

        /// <summary>
        /// Allows one load at a time; released by Timer_Tick or BaseControl_ConsoleMessage, or by
        /// ChangeTileAsync when nothing is loaded, so a load that never reports leaves the next one waiting.
        /// </summary>
        SemaphoreSlim semaphore = new SemaphoreSlim(1,1);

        /// <summary>
        /// Limits the error message box to one per InitReload; BaseControl_ConsoleMessage clears it
        /// after showing an error and InitReload sets it again.
        /// </summary>
        private bool showError = true;
        

        public PowerBiTileItem(PowerBiTileInfo model) : base(model)
        {
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            Mover = GetTemplateChild("Mover") as MoveThumb;
            MessagePanel = GetTemplateChild("MessagePanel") as Grid;
            
            // full pixel es Hack
            if (_rasterScale == null)
            {
                _rasterScale = new Helpers.CefRasterScaleTracker(this, () => BaseControl);
            }
            _rasterScale.Attach();

            // The timer must exist before InitReload, whose tile branch starts it without a null
            // check.
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(3);
            _timer.Tick += Timer_Tick;
            InitReload();

        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Without this guard a tick with nothing pending would release the semaphore beyond
            // its single slot. With a pending load the timer stops after one tick.
            if(waitCount > 0)
            {
                _timer.Stop();
                waitCount--;
                semaphore.Release();
            }

        }

        private void BaseControl_ConsoleMessage(object sender, CefSharp.ConsoleMessageEventArgs e)
        {
            // Both markers end a load, so an error does not leave the next queued load waiting.
            if (e.Message.Contains("Report Loaded") || e.Message.Contains("Error"))
            {
                if(e.Message.Contains("Error"))
                {
                    if (showError)
                    {
                        // Invoke runs the message box on the WPF application dispatcher instead of
                        // the thread that raised the console event.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessageBoxHelper.ShowError(MainWindow.Current, e.Message);
                        }
                        );
                        showError = false;
                    }
                }

                if(waitCount > 0)
                {
                    waitCount--;
                    semaphore.Release();
                }
                
            }
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            try
            {
                // The first load starts from this handler once the browser reports an
                // initialization change.
                BaseControl.IsBrowserInitializedChanged += BaseControl_IsBrowserInitializedChanged;
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, e);
            }
        }

        private void InitReload()
        {
            // ReportId takes precedence. When both ids are set the console path is used and the
            // timer is stopped.
            if(Model.ReportId.IsNotNullOrEmpty())
            {
                _timer?.Stop();
                // Removing before adding keeps exactly one subscription however often InitReload
                // runs.
                BaseControl.ConsoleMessage -= BaseControl_ConsoleMessage;
                BaseControl.ConsoleMessage += BaseControl_ConsoleMessage;
            }
            else if(Model.TileId.IsNotNullOrEmpty())
            {
                _timer.Start();
                // A tile ignores console output and relies on Timer_Tick alone.
                BaseControl.ConsoleMessage -= BaseControl_ConsoleMessage;
            }
            showError = true;
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            // No return after InitReload: an id change also falls through to the reload branch
            // below.
            if(propertyName.Equals("ReportId") || propertyName.Equals("TileId"))
            {
               InitReload(); 
            }
            
            if (propertyName == "ReportPage")
            { 
                // Only ReportPage switches the page inside the already loaded page; every other
                // change takes the reload branch.
                this.Dispatcher.Invoke(async () => await ChangePageAsync(Model.ReportPage).ConfigureAwait(true));
            }
            else if (Model.TileId.IsNotNullOrEmpty() || Model.ReportId.IsNotNullOrEmpty())
            {
                // Any other model change reloads the page while a report or tile is set; a page
                // change only switches pages.
                this.Dispatcher.Invoke(() => ChangeTileAsync().ConfigureAwait(true));
            }
        }

        private async Task ChangeTileAsync()
        {
            // The count is checked and raised before waiting. The first call goes from 0 to 1 and
            // runs, a second goes to 2 and waits, and a third returns without queuing.
            if (waitCount >= 2)
            {
                return;
            }


            waitCount++;

            await semaphore.WaitAsync();

            if (Model.TileId.IsNotNullOrEmpty())
            {
                // Started after the semaphore is acquired, so the three seconds include the token
                // request.
                _timer.Start();
            }

            try
            {
                var authToken = string.Empty;

                // No connection, or a connection without a stored token, leaves authToken empty
                // and goes to ReleaseLoad.
                if(Model.Connection != null && Model.Connection.AuthToken.IsNotNullOrEmpty())
                {
                    authToken = await PowerBiViewSession.Instance.ObtainAccessTokenFromRefreshTokenAsync(Model.Connection).ConfigureAwait(true);
                }

                if (!string.IsNullOrEmpty(authToken))
                {
                    var assembly = Assembly.GetExecutingAssembly();
                    var resourceName = "Obdenix.Designer.OutputFiles.PowerBI.html";

                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string html = reader.ReadToEnd();
                        // Each #NAME# marker in the template is replaced with the matching model
                        // value.
                        html = html.Replace("#DASHBOARDID#", Model.DashboardId);
                        html = html.Replace("#TILEID#", Model.TileId);
                        html = html.Replace("#REPORTID#", Model.ReportId);

                        html = html.Replace("#ACCESSTOKEN#", authToken);

                        var settings = ScriptHelper.EvalText(Model.ReportSettings, null,true,false,false);

                        html = html.Replace("#REPORTSETTINGS#", settings);

                        // An empty filter becomes the literal "[]". Otherwise the filter text,
                        // like the settings, first goes through ScriptHelper.EvalText.
                        var filter = Model.ReportFilter.IsNullOrEmpty() ? "[]" : ScriptHelper.EvalText(Model.ReportFilter, null, true,false,false);

                        html = html.Replace("#REPORTFILTER#", filter);


                        // null hat Webversion nicht gemocht
                        string groupId = Model.GroupId == null ? string.Empty : Model.GroupId;
                        html = html.Replace("#GROUPID#", groupId);

                        // Ten is subtracted from each size. A model height of 300 writes "290"
                        // into the page.
                        html = html.Replace("#HEIGHT#", (Model.Height - 10).ToString());
                        html = html.Replace("#WIDTH#", (Model.Width - 10).ToString());


                        if (!BaseControl.IsDisposed)
                        {
                            BaseControl.LoadHtml(html, "http://nothing");
                            MessagePanel.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            MessagePanel.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // Nothing is loaded, so no console message or tick will arrive; the load is
                    // ended here.
                    ReleaseLoad();
                }
            }
            catch (Exception e)
            {
                ReleaseLoad();
                MessageBoxHelper.ShowError(MainWindow.Current, e);
            }
            

        }

        /// <summary>
        /// Ends the current load the same way Timer_Tick and the console handler do. The waitCount
        /// guard keeps the semaphore from exceeding one slot.
        /// </summary>
        private void ReleaseLoad()
        {
            _timer?.Stop();
            if (waitCount > 0)
            {
                waitCount--;
                semaphore.Release();
            }
        }


        private async Task ChangePageAsync(int page)
        {

            // Runs in the loaded page and calls getPages on a global named tile, then activates
            // the page at that array index. ReportPage 2 selects p[2], the third page.
            await BaseControl.EvaluateScriptAsync("eval",$"tile.getPages().then(p => p[{page}].setActive());").ConfigureAwait(true);
        }

        /// <summary>
        /// async void because it is an event handler; exceptions inside ChangeTileAsync are caught
        /// there.
        /// </summary>
        private async void BaseControl_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            await ChangeTileAsync();
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);
            _rasterScale?.Detach();

            if (BaseControl != null)
            {
                BaseControl.IsBrowserInitializedChanged -= BaseControl_IsBrowserInitializedChanged;
                BaseControl.ConsoleMessage -= BaseControl_ConsoleMessage;
                BaseControl.Dispose();
            }
        }

        /// <summary>
        /// Checks Chromium availability before creating a model. On failure it shows the error and
        /// returns null instead of a model.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            try
            {
                ChromiumHelper.TryUseChromium();

                return new PowerBiTileInfo();
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, e);
                return null;
            }
        }

        public override void DefaultAction()
        {
            
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        var dialog = new PowerBiDialog(Model) { Owner = MainWindow.Current };
                        // Only a confirmed dialog reloads. Raising the id name makes
                        // UpdateVisualOnModelChanged run InitReload and ChangeTileAsync even when
                        // the id value did not change.
                        if (dialog.ShowDialog().GetValueOrDefault())
                        {
                            if(!string.IsNullOrEmpty(Model.ReportId))
                            {
                                Model.RaisePropertyChanged(nameof(PowerBiTileInfo.ReportId));
                            }
                            else if(!string.IsNullOrEmpty( Model.TileId))
                            {
                                Model.RaisePropertyChanged(nameof(PowerBiTileInfo.TileId));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBoxHelper.ShowError(MainWindow.Current, e);
                    }
                });
            }
        }
    }
