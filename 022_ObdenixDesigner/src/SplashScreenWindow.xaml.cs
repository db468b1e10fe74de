/*
 * A startup splash window that shows the version and the latest progress message. AddMessage and
 * ClearMessage run through the window's dispatcher with Invoke, so they can be called from any
 * thread. LoadComplete marks loading as finished and shuts that dispatcher down. If the window
 * closes before LoadComplete, the whole application is shut down.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Obdenix.Designer
{
    public partial class SplashScreenWindow : Window, ISplashScreen
    {
        private bool _loadCompleted;

        /// <summary>
        /// Set when the package the Designer opens at start could not be opened.
        /// </summary>
        public bool PackageError { get; set; }

        public SplashScreenWindow()
        {
            this.InitializeComponent();
            this.Closed += OnClosed;

            VersionNumber.Text = ResourcesHelper.GetValue("_General_Version") + " " + Core.Versioning.CurrentVersion.Version.ToReleaseString();
            // The branch name and debug build count are appended only for debug builds made from a
            // branch.
            if (Core.Versioning.CurrentVersion.IsCurrentDebug == true && Core.Versioning.CurrentVersion.IsBranchBuild)
            {
                VersionNumber.Text += " (" + Core.Versioning.CurrentVersion.BranchName + " " +
                                                                Core.Versioning.CurrentVersion.DebugBuildCount + ")";
            }

        }

        public void AddMessage(string message)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                DetailsText.Text = message;
            }));
        }

        public void ClearMessage()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                DetailsText.Text = string.Empty;
            }));
        }

        public void LoadComplete()
        {
            _loadCompleted = true;
            // The completion flag is set before the shutdown so that OnClosed sees it and leaves
            // the application running.
            this.Dispatcher.InvokeShutdown();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            if (_loadCompleted)
                return;

            // Shutdown is posted with BeginInvoke to the application's dispatcher rather than
            // called directly from this window's handler.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() => { Application.Current.Shutdown(); }));
        }
    }
}
