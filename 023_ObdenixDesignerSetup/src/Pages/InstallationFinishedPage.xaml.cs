/*
 * Final wizard page. On Finish it can launch the installed designer executable, and it opens a
 * language-dependent release notes page in the browser when that executable's file description
 * matches an expected value. After both steps it shuts the application down. Both steps look in
 * App.InstallPath, so they see the files just extracted there. A failure while launching, reading
 * version info or opening the page is logged as a warning and never stops shutdown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Setup.Services;

namespace Obdenix.Designer.Setup.Pages
{
    public partial class InstallationFinishedPage : Page
    {
        public InstallationFinishedPage()
        {
            InitializeComponent();
            VersionLabel.Content = $"Version {App.SetupInfo.Version}";
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit checked state launches the
            // program.
            if (LaunchApplicationCheckBox.IsChecked == true)
            {
                StartDesigner();
            }

            if (IsMasterBuild())
            {
                OpenHelpPage();
            }

            // Shutdown runs after both optional steps, whatever their outcome.
            Application.Current.Shutdown();
        }

        private void StartDesigner()
        {
            var designerPath = Path.Combine(App.InstallPath, "Obdenix.Designer.exe");
            // If the executable is missing, the launch is skipped without any log entry.
            if (File.Exists(designerPath))
            {
                try
                {
                    // The program is started through explorer.exe with its path as the argument,
                    // so the shell starts it rather than this process.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = "explorer.exe",
                        Arguments = designerPath,
                        UseShellExecute = false
                    });
                    LogService.Log($"Launched Designer via explorer.exe: {designerPath}");
                }
                catch (Exception ex)
                {
                    LogService.LogWarning($"Could not launch Designer: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Determines whether the installed files belong to a master/daily build
        /// based on the FileDescription embedded in Obdenix.Designer.exe.
        /// </summary>
        private static bool IsMasterBuild()
        {
            try
            {
                var designerPath = Path.Combine(App.InstallPath, "Obdenix.Designer.exe");
                if (File.Exists(designerPath))
                {
                    var versionInfo = FileVersionInfo.GetVersionInfo(designerPath);
                    // The description is trimmed and compared case-insensitively, so one that
                    // differs only by surrounding spaces or letter case still matches. A null
                    // description never matches.
                    var description = versionInfo.FileDescription?.Trim();
                    LogService.Log($"Designer FileDescription: '{description}'");
                    return string.Equals(description, "Obdenix Designer", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not read Designer FileDescription: {ex.Message}");
            }

            // This is reached when the executable is missing or reading its version info threw.
            return false;
        }

        private static void OpenHelpPage()
        {
            try
            {
                var url = "https://help.vendor.example/misc/en-version-history.html?utm_campaign=Obdenix+Designer&utm_source=Initial";

                var culture = System.Globalization.CultureInfo.CurrentUICulture;
                // Only the two-letter language code decides. Any German culture, such as de-AT,
                // picks the German page, and every other culture gets the English one.
                var isGerman = culture.TwoLetterISOLanguageName.Equals("de", StringComparison.OrdinalIgnoreCase);

                if (isGerman)
                {
                    url = "https://help.vendor.example/misc/de-versionshistorie.html?utm_campaign=Obdenix+Designer&utm_source=Initial";
                }

                // UseShellExecute set to true hands the URL to the system's default handler,
                // normally the browser.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                LogService.Log($"Opened help page: {url}");
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not open help page: {ex.Message}");
            }
        }
    }
}
