/*
 * Hosts the setup wizard in a Frame. On load it can play an intro video over the page area,
 * extracted from an embedded resource to a temp file, and it shows the welcome page unless told to
 * skip it. The video layer fades out when playback ends, or is hidden at once with Escape, and the
 * temp file is deleted when the window closes. Navigating away from the welcome page, or to the
 * finished page, slides the new page in from the right; oldPage remembers the previous page for
 * that decision.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Obdenix.Designer.Setup.Pages;
using Obdenix.Designer.Setup.Services;

namespace Obdenix.Designer.Setup.Windows
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the page that arrived in the last FrameNavigating call; it is null before the
        /// first navigation.
        /// </summary>
        private Page? oldPage = null;

        private string? _tempVideoPath;
        private bool _showVideo;

        /// <summary>
        /// When true, no page is shown on load, and the frame stays empty until NavigateTo is
        /// called.
        /// </summary>
        private bool _skipWelcome;

        public MainWindow(bool showVideo = true, bool skipWelcome = false)
    {
        InitializeComponent();
        _showVideo = showVideo;
        _skipWelcome = skipWelcome;
        Loaded += MainWindow_Loaded;
        Closed += MainWindow_Closed;
    }

        private Frame Frame => MainFrame;

        /// <summary>
        /// Lets code outside the window put a page into the frame; that navigation passes through
        /// FrameNavigating like any other.
        /// </summary>
        public void NavigateTo(Page page)
        {
            Frame.Navigate(page);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_showVideo)
            {
                // The video starts before the welcome page navigation, and its overlay covers the
                // page until it is hidden.
                PlayVideo();
            }
            if (!_skipWelcome)
            {
                Frame.Navigate(new WelcomePage());
            }
        }

        private void PlayVideo()
        {
            try
            {
                // Extract embedded video preserving extension for MediaPlayer
                _tempVideoPath = Path.Combine(Path.GetTempPath(), "obdenix_designer.mp4");
                // The temp file keeps an .mp4 extension for the media element. Its name is fixed,
                // so a later run overwrites the same file.
                WriteResourceToFile("Obdenix.Designer.Setup.animation.mp4", _tempVideoPath);

                // WriteResourceToFile writes nothing when the resource is missing, so in that case
                // the overlay stays hidden and no error is logged.
                if (File.Exists(_tempVideoPath))
                {
                    Video.Source = new Uri(_tempVideoPath);
                    Video.MediaEnded += Video_MediaEnded;
                    VideoGrid.Visibility = Visibility.Visible;
                    Video.Play();

                    LogService.Log("Video playback started.");
                }
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not play video: {ex.Message}");
                VideoGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void Video_MediaEnded(object? sender, RoutedEventArgs e)
        {
            HideVideo();
        }

        private void HideVideo()
        {
            var animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(1)
            };

            // The grid is collapsed only once the one-second fade has finished.
            animation.Completed += (s, a) =>
            {
                VideoGrid.Visibility = Visibility.Collapsed;
                VideoGrid.Opacity = 1;
            };

            VideoGrid.BeginAnimation(OpacityProperty, animation);
        }

        private static void WriteResourceToFile(string resourceName, string filePath)
        {
            using var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            // A missing resource returns quietly without creating any file.
            if (stream == null) return;

            // FileMode.Create overwrites any earlier file at this path.
            using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            stream.CopyTo(fileStream);
        }

        private void MainWindow_Closed(object? sender, EventArgs e)
        {
            try
            {
                // Stopping playback and clearing the source come before deletion, so the media
                // element is no longer using the file.
                Video.Stop();
                Video.Source = null;

                if (!string.IsNullOrEmpty(_tempVideoPath) && File.Exists(_tempVideoPath))
                    File.Delete(_tempVideoPath);
            }
            catch
            {
                // Ignore cleanup errors
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is pressed, hence the check.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape acts only while the overlay is visible, and unlike the end-of-media path, it
            // hides the overlay at once with no fade.
            if (e.Key == Key.Escape && VideoGrid.Visibility == Visibility.Visible)
            {
                Video.Stop();
                VideoGrid.Visibility = Visibility.Collapsed;
                LogService.Log("Video skipped by user.");
            }
        }

        private void FrameNavigating(object sender, NavigatingCancelEventArgs e)
        {
            var newPage = e.Content as Page;

            // For example, going from the welcome page to the next page animates, while going from
            // path selection to the progress page does not. The left margin runs from 500 to 0
            // over 0.5 s, slowing down over the last 70 percent.
            if (oldPage is WelcomePage ||
                newPage is InstallationFinishedPage)
            {
                var animation = new ThicknessAnimation();
                animation.Duration = TimeSpan.FromSeconds(0.5);
                animation.DecelerationRatio = 0.7;
                animation.To = new Thickness(0, 0, 0, 0);
                animation.From = new Thickness(500, 0, 0, 0);
                newPage.BeginAnimation(FrameworkElement.MarginProperty, animation);
            }

            // This is updated on every navigation, including ones that do not animate.
            oldPage = newPage;
        }
    }
}
