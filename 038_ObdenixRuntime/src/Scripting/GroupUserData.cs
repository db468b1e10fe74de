/*
 * Exposes a list of WPF elements to MoonSharp scripts as one group. Scripts can read or set
 * visibility for all members at once, or capture the group as one PNG image that is printed,
 * returned as base64, mailed, stored in the hub, or uploaded to OneDrive or SharePoint. Every
 * capture first calls GetControls, which briefly makes collapsed members visible, waits for a
 * render pass and records them in _collapsedForSnapshot. CombineBitmapsWithMargins then renders
 * the parent grid, collapses those members again and crops to the group's bounding box. It is the
 * only caller of RestoreCollapsed, so GetControls must always be followed by it.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Controls;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Scripting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// The list order matters for captures: the first element must be an ObdenixControl inside an
    /// ObdenixGrid, because that grid is rendered and cropped.
    /// </summary>
    internal class GroupUserData : DynamicUserData<List<FrameworkElement>>
    {
        public GroupUserData(List<FrameworkElement> controls) : base(controls) { }

        // Elements shown only for a snapshot; they are collapsed again once the group is rendered.
        private readonly List<FrameworkElement> _collapsedForSnapshot = new List<FrameworkElement>();

        //Properties
        [MoonSharpVisible(true)]
        public bool Visible
        {
            get => GetVisible();
            set => SetVisible(value);
        }

        //Methods
        [MoonSharpVisible(true)]
        public void Show()
        {
            SetVisible(true);
        }

        [MoonSharpVisible(true)]
        public void Hide()
        {
            SetVisible(false);
        }

        [MoonSharpVisible(true)]
        public void Print(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The capture and the PrinterHelper.Print call both run inside the callback, and the
            // script gets no result back.
            DispatcherHelper.Run(async () =>
            {
                var controls = await GetControls();

                //Compute union of the controls
                var combined = CombineBitmapsWithMargins(controls);


                PrinterHelper.Print(combined);
            });
        }

        [MoonSharpVisible(true)]
        public string To64Image(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The TaskCompletionSource carries either the base64 string or the exception out of
            // the dispatcher callback, so this method can hand a plain string back to the script.
            var tcs = new TaskCompletionSource<string>();

            DispatcherHelper.Run(async () =>
            {
                try
                {
                    var controls = await GetControls();
                    var combined = CombineBitmapsWithMargins(controls);

                    using (var stream = new MemoryStream())
                    {
                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(combined));
                        encoder.Save(stream);

                        var bytes = stream.ToArray();
                        var base64String = Convert.ToBase64String(bytes);

                        tcs.SetResult(base64String);
                    }
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            // This blocks the script's thread until the callback sets a result.
            // GetAwaiter().GetResult() rethrows a stored exception as itself, not wrapped in an
            // AggregateException.
            return tcs.Task.GetAwaiter().GetResult();
        }

        [MoonSharpVisible(true)]
        public void SendAsMail(string mailTo, string subject, string body, string connectionID)
        {
            // Capture and encoding errors are caught and logged, not passed to the script. The
            // send itself starts on a thread-pool task, so this method returns before the mail
            // goes out.
            DispatcherHelper.Run(async () =>
            {
                try
                {
                    var controls = await GetControls();

                    // Combine the bitmap
                    var combined = CombineBitmapsWithMargins(controls);

                    // Convert the combined BitmapSource to PNG
                    byte[] data = null;
                    using (var stream = new MemoryStream())
                    {
                        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(combined));
                        encoder.Save(stream);
                        data = stream.ToArray();
                    }

                    // With no connection ID the mail goes through the Obdenix server, otherwise
                    // through the named connection.
                    if (connectionID.IsNullOrEmpty())
                    {
                       Task.Run(async () =>
                        {
                            return MailModule.SendMailViaObdenixServerWithScreenshot(mailTo, subject, body, data);
                        });
                    }
                    else
                    {
                        Task.Run(async () =>
                        {
                            return MailModule.SendMailWithScreenshot(connectionID, mailTo, subject, body, data);
                        });
                    }
                }
                catch (Exception ex)
                {
                    Common.Logging.Log.Error(ex, "Unable to send mail.");
                }
            });
        }

        [MoonSharpVisible(true)]
        public void SendAsMailInBody(string mailTo, string subject, string body, string connectionID)
        {
            // This matches SendAsMail step for step; only the two MailModule methods called at the
            // end differ.
            DispatcherHelper.Run(async () =>
            {
                try
                {
                    var controls = await GetControls();

                    // Combine the bitmap
                    var combined = CombineBitmapsWithMargins(controls);

                    // Convert the combined BitmapSource to PNG
                    byte[] data = null;
                    using (var stream = new MemoryStream())
                    {
                        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(combined));
                        encoder.Save(stream);
                        data = stream.ToArray();
                    }

                    // Same routing as SendAsMail: an empty connection ID means the Obdenix
                    // server, otherwise the named connection.
                    if (connectionID.IsNullOrEmpty())
                    {
                        Task.Run(async () =>
                        {
                            return MailModule.SendMailViaObdenixServerWithScreenshotInBody(mailTo, subject, body, data);
                        });
                    }
                    else
                    {
                        Task.Run(async () =>
                        {
                            return MailModule.SendMailWithScreenshotInBody(connectionID, mailTo, subject, body, data);
                        });
                    }
                }
                catch (Exception ex)
                {
                    Common.Logging.Log.Error(ex, "Unable to send mail.");
                }
            });
        }

        [MoonSharpVisible(true)]
        public void StoreInHub(string folder, string name, string username = "")
        {

            // The username defaults to an empty string and is passed unchanged to
            // ObdenixHubHelper.SaveFile. Failures in capture, encoding or saving are logged
            // instead of being returned to the script.
            DispatcherHelper.Run(async () =>
            {
                try
                {

                    var controls = await GetControls();

                    // Combine the bitmap
                    var combined = CombineBitmapsWithMargins(controls);

                    // Convert the combined BitmapSource to PNG
                    byte[] data = null;
                    using (var stream = new MemoryStream())
                    {
                        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(combined));
                        encoder.Save(stream);
                        data = stream.ToArray();
                    }

                    name = FileHelper.EnsurePngExtension(name);

                    Helpers.ObdenixHubHelper.SaveFile(data, folder, name, username);
                    
                }
                catch (Exception ex)
                {
                    Common.Logging.Log.Error(ex, $"Unable to store in Obdenix Hub.");
                }                
            });

        }

        [MoonSharpVisible(true)]
        public void SaveScreenshotToOneDrive(string connection, string folder, string filename)
        {
            filename = FileHelper.EnsurePngExtension(filename);

            // The connection is looked up on the calling thread before anything is dispatched. A
            // connection that is not a MicrosoftGraphConnection therefore makes this cast throw in
            // the script call itself, before any capture.
            var graphConnection = (MicrosoftGraphConnection)RuntimeApplication.Current.ConnectionCollection[connection];


            DispatcherHelper.Run(async () =>
            {
                try
                {
                    var controls = await this.GetControls();

                    // Combine the bitmap
                    var combined = CombineBitmapsWithMargins(controls);

                    // Convert the combined BitmapSource to PNG
                    byte[] data = null;
                    using (var stream = new MemoryStream())
                    {
                        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(combined));
                        encoder.Save(stream);
                        data = stream.ToArray();
                    }

                    // Upload to OneDrive:
                    _ = Task.Run(async () =>
                    {
                        // The upload runs on a thread-pool task, so its outcome only reaches the
                        // log: true is logged as info and false as an error, both with the
                        // folder/filename path.
                        bool result = await new MicrosoftGraphHelper().UploadFileToOneDrive(
                             graphConnection,
                             folder,
                             filename,
                             data
                         );

                        if (result)
                        {
                            Common.Logging.Log.Info("Screenshot of group uploaded to OneDrive at " + folder + "/" + filename);
                        }
                        else
                        {
                            Common.Logging.Log.Error("Screenshot of group upload to OneDrive failed at " + folder + "/" + filename);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Common.Logging.Log.Error($"Exception while uploading screenshot of group to OneDrive at {folder}/{filename}: {ex.Message}", ex);
                }
            });
        }

        [MoonSharpVisible(true)]
        public void SaveScreenshotToSharePoint(string connection, string folder, string filename)
        {
            filename = FileHelper.EnsurePngExtension(filename);

            var graphConnection = (MicrosoftGraphConnection)RuntimeApplication.Current.ConnectionCollection[connection];

            DispatcherHelper.Run(async () =>
            {
                try
                {
                    
                    var controls = await this.GetControls();

                    // Combine the bitmap
                    var combined = CombineBitmapsWithMargins(controls);

                    // Convert the combined BitmapSource to PNG
                    byte[] data = null;
                    using (var stream = new MemoryStream())
                    {
                        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(combined));
                        encoder.Save(stream);
                        data = stream.ToArray();
                    }

                    // Upload to SharePoint:
                    _ = Task.Run(async () =>
                    {
                        bool result = await new MicrosoftGraphHelper().UploadFileToSharePoint(
                             graphConnection,            // The MicrosoftGraphConnection you already have
                             folder,                  // e.g. "MyDocumentLibrary/WebSite/images"
                             filename,                // e.g. "dashboardScreenshot.png"
                             data

                         );
                        if (result)
                        {
                            Common.Logging.Log.Info("Screenshot of group uploaded to SharePoint at " + folder + "/" + filename);
                        }
                        else
                        {
                            Common.Logging.Log.Error("Screenshot of group upload to SharePoint failed at " + folder + "/" + filename);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Common.Logging.Log.Error($"Exception while uploading screenshot of group to SharePoint at {folder}/{filename}: {ex.Message}", ex);
                }
            });
        }




        //Help methods
        protected virtual bool GetVisible()
        {
            // The check stops at the first member that is not Visible, so Hidden and Collapsed
            // both count as invisible. An empty group returns true because the loop never fails.
            return PerfomActionForEachControlUntil(control => control.Visibility == Visibility.Visible);
        }

        protected virtual void SetVisible(bool value)
        {
            // False maps to Collapsed rather than Hidden, so hidden members give up their layout
            // space. GetControls reveals only Collapsed members for a snapshot, never Hidden ones.
            var visibility = value ? Visibility.Visible : Visibility.Collapsed;
            PerfomActionForEachControl(control => control.Visibility = visibility);
        }

        protected virtual void PerfomActionForEachControl(Action<FrameworkElement> action)
        {
            // A null action does nothing; otherwise every member is changed inside a single
            // DispatcherHelper.Run call rather than one call per element.
            if (action != null)
            {
                DispatcherHelper.Run(() =>
                {
                    foreach (var control in Value)
                        action(control);
                });
            }
        }

        protected virtual bool PerfomActionForEachControlUntil(Func<FrameworkElement, bool> func)
        {
            // A null predicate yields false. Otherwise the loop's result comes back through
            // DispatcherHelper.Run, and it is true only if the predicate holds for every member.
            return func != null && DispatcherHelper.Run(() =>
            {
                foreach (var control in Value)
                {
                    if (!func(control))
                        return false;
                }

                return true;
            });
        }

        private async Task<List<FrameworkElement>> GetControls()
        {
            // Members are handled one at a time in list order. Each is revealed if collapsed, laid
            // out and awaited for a render pass before the next starts, so the returned list keeps
            // the order of Value.
            var controls = new List<FrameworkElement>();

            foreach (var control in Value)
            {
                bool hidden = false;

                // Temporarily show collapsed elements for correct rendering
                if (control.Visibility == Visibility.Collapsed)
                {
                    hidden = true;
                    control.Visibility = Visibility.Visible;
                }

                // Force layout refresh for this element
                control.UpdateLayout();

                // Wait until rendering is complete
                await WaitForRender(control);
                controls.Add(control);

                // Visibility is restored once the group has been rendered
                if (hidden)
                    _collapsedForSnapshot.Add(control);
            }
            return controls;
        }

        private void RestoreCollapsed()
        {
            // Sets Collapsed again on every member GetControls revealed, then empties the list so
            // the next capture starts clean. Members that were Visible or Hidden before the
            // capture are not touched.
            foreach (var control in _collapsedForSnapshot)
                control.Visibility = Visibility.Collapsed;
            _collapsedForSnapshot.Clear();
        }

        private async Task WaitForRender(FrameworkElement control)
        {
            // Awaiting an empty operation queued at Render priority resumes only after the
            // dispatcher has worked through operations already queued at that priority or higher.
            // That lets the revealed element's layout and render pass run first.
            await control.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render);
        }

        /// <summary>
        /// Combines multiple ObdenixControls into one bitmap,
        /// preserving margin from parent layout grid.
        /// </summary>
        private BitmapSource CombineBitmapsWithMargins(List<FrameworkElement> controls)
        {
            // An empty list ends here with ArgumentNullException, the same as a null one.
            if (controls == null || controls.Count == 0)
                throw new ArgumentNullException(nameof(controls));

            // Only the first member is used to find the grid. If it is not an ObdenixControl, or
            // GetParent finds no ObdenixGrid, the revealed members are collapsed again before
            // throwing, so visibility is put back even on failure.
            var firstControl = controls[0] as Obdenix.Runtime.Controls.ObdenixControl;
            var layoutGrid = firstControl?.GetParent<ObdenixGrid>();
            if (layoutGrid == null)
            {
                RestoreCollapsed();
                throw new InvalidOperationException("Parent layoutGrid not found.");
            }

            // Margins are read as positions in the grid, and a NaN (auto) Width or Height falls
            // back to the rendered size. Example: A at margin 10,20 sized 100x50 and B at 200,40
            // with auto width rendering 80 and height 30 give minX 10, minY 20, maxX 280, maxY 70,
            // so the box is 270x50 DIPs.
            double minX = controls.Min(c => c.Margin.Left);
            double minY = controls.Min(c => c.Margin.Top);
            double maxX = controls.Max(c => c.Margin.Left + (double.IsNaN(c.Width) ? c.ActualWidth : c.Width));
            double maxY = controls.Max(c => c.Margin.Top + (double.IsNaN(c.Height) ? c.ActualHeight : c.Height));

            // Bbox in layout units (DIPs)
            double cropWidthDip = Math.Max(1, maxX - minX);
            double cropHeightDip = Math.Max(1, maxY - minY);

            // Make sure layout is measured/arranged before rendering
            layoutGrid.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Measuring with infinite space and arranging at the desired size lays the grid out at
            // its natural, unconstrained size before it is rendered.
            layoutGrid.Arrange(new Rect(layoutGrid.DesiredSize));
            layoutGrid.UpdateLayout();

            // Full-grid bitmap at monitor DPI (crisp)
            var fullBmp = Obdenix.Runtime.Helpers.ScreenshotManager.RenderVisualAtDisplayDpi(layoutGrid);
            // Revealed members are collapsed again right after the full render and before
            // cropping, because the bitmap already holds their pixels.
            RestoreCollapsed();
            // Freezing makes the bitmap immutable and readable from other threads. CanFreeze is
            // checked first because Freeze throws on objects that cannot be frozen.
            if (fullBmp.CanFreeze) fullBmp.Freeze();

            // Convert DIP crop rect to physical pixels using the same DPI as the render
            var dpi = VisualTreeHelper.GetDpi(layoutGrid);
            // The origin is floored and the size rounded up so that partial pixels at the edges
            // stay inside the crop. Continuing the example at DpiScale 1.5: cropX 15, cropY 30,
            // cropW 405, cropH 75.
            int cropX = (int)Math.Floor(minX * dpi.DpiScaleX);
            int cropY = (int)Math.Floor(minY * dpi.DpiScaleY);
            int cropW = (int)Math.Ceiling(cropWidthDip * dpi.DpiScaleX);
            int cropH = (int)Math.Ceiling(cropHeightDip * dpi.DpiScaleY);

            // Clamp to bitmap bounds
            cropX = Math.Max(0, Math.Min(cropX, fullBmp.PixelWidth - 1));
            cropY = Math.Max(0, Math.Min(cropY, fullBmp.PixelHeight - 1));
            cropW = Math.Max(1, Math.Min(cropW, fullBmp.PixelWidth - cropX));
            cropH = Math.Max(1, Math.Min(cropH, fullBmp.PixelHeight - cropY));

            var cropped = new CroppedBitmap(fullBmp, new Int32Rect(cropX, cropY, cropW, cropH));
            if (cropped.CanFreeze) cropped.Freeze();
            return cropped;
        }
    }
}
