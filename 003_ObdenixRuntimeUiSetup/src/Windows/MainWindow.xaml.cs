/*
 * Hosts the setup pages in a frame and can play an intro video from an embedded resource. The
 * video is copied to a temp file, because the player needs a file URI, and the file is deleted
 * when the window closes. Pages slide in on navigation when leaving the welcome page or arriving
 * at the finished page. Escape hides the video, and dragging with the left button moves the
 * window.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Obdenix.Runtime.UiSetup.Pages;
using Page = System.Windows.Controls.Page;

namespace Obdenix.Runtime.UiSetup.Windows;

public partial class MainWindow : Window
{
    private string _videoTempFile;

    public MainWindow(bool showVideo = true)
    {
        InitializeComponent();
        Loaded += MainWindow_Loaded;
        Closed += MainWindow_Closed;
        if (showVideo)
        {
            // Extracting the video can itself hide the video area when the resource or the copy
            // fails.
            WriteResourceToFile();
        }
        else
        {
            VideoGrid.Visibility = System.Windows.Visibility.Hidden;
        }
    }

    /// <summary>
    /// Short alias for the XAML frame that shows the pages.
    /// </summary>
    Frame Frame => MainFrame;

    public void NavigateTo(Page page)
    {
        Frame.Navigate(page);
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Every window starts on the welcome page once it has loaded.
        Frame.Navigate(new WelcomePage());
    }

    /// <summary>
    /// The temp video is deleted on close. A failed delete, for example while the file is still in
    /// use, is ignored.
    /// </summary>
    private void MainWindow_Closed(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(_videoTempFile) && File.Exists(_videoTempFile))
        {
            try
            {
                File.Delete(_videoTempFile);
            }
            catch
            {
            }
        }
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove is only valid while the left button is pressed, so other buttons are ignored.
        if (e.ChangedButton == MouseButton.Left)
        {
            DragMove();
        }
    }

    private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            VideoGrid.Visibility = System.Windows.Visibility.Hidden;
        }
    }

    /// <summary>
    /// Copies the embedded video to a fixed temp file name, replacing any earlier copy. Any failure
    /// hides the video area so setup goes on without it.
    /// </summary>
    private void WriteResourceToFile()
    {
        // The path is set before the copy so the Closed handler also removes a partly written
        // file.
        _videoTempFile = Path.Combine(Path.GetTempPath(), "obdenix.mp4");
        try
        {
            using (var resourceStream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Obdenix.Runtime.UiSetup.animation.mp4"))
            {
                if (resourceStream == null)
                {
                    VideoGrid.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }

                using (var fileStream = new FileStream(_videoTempFile, FileMode.Create, FileAccess.Write))
                {
                    resourceStream.CopyTo(fileStream);
                }
            }

            if (File.Exists(_videoTempFile))
            {
                Video.Source = new Uri(_videoTempFile);
            }
            else
            {
                VideoGrid.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        catch
        {
            VideoGrid.Visibility = System.Windows.Visibility.Hidden;
        }
    }

    private System.Windows.Controls.Page oldPage = null;

    /// <summary>
    /// Slides the incoming page in from a left margin of 500 to 0 over half a second, slowing
    /// through the last 70%. It then records the page so the next navigation knows what it is
    /// leaving.
    /// </summary>
    private void FrameNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
    {
        var newPage = e.Content as System.Windows.Controls.Page;
        if (oldPage is WelcomePage || newPage is InstallationFinishedPage)
        {
            var animation = new ThicknessAnimation();
            animation.Duration = TimeSpan.FromSeconds(0.5);
            animation.DecelerationRatio = 0.7;
            animation.To = new System.Windows.Thickness(0, 0, 0, 0);
            animation.From = new System.Windows.Thickness(500, 0, 0, 0);
            newPage.BeginAnimation(FrameworkElement.MarginProperty, animation);
        }

        oldPage = newPage;
    }

}
