/*
 * Shows a screenshot image and stores it as PNG. On load, the displayed image is saved at 960×540
 * under the user's ApplicationData folder in an Obdenix subfolder, named after the box name given
 * to the constructor. The Save button asks for a path and writes the image at its own size. The
 * sized SaveFile overload rescales by drawing into a render target; the plain overload encodes the
 * source directly.
 */
#nullable disable

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.VisualBasic.CompilerServices;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using static Obdenix.StringExtensions;

namespace Obdenix.Designer
{
public partial class ScreenshotDialog : Controls.ObdenixWindow
{
public BitmapImage ImgContent { get; set; }

        private readonly string _boxName;

        internal ScreenshotDialog(string boxName)
        {
            this.InitializeComponent();
            // Bindings in the window's markup resolve against this dialog's own properties, such
            // as ImgContent.
            DataContext = this;
            _boxName = boxName;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () =>
                                                                    {
                                                                        var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                                                                        // CreateDirectory does nothing when the folder
                                                                        // already exists, so repeated loads are fine.
                                                                        Directory.CreateDirectory($@"{appDataPath}\Obdenix");

                                                                        // Image.Source is null here if it is not a
                                                                        // BitmapSource.
                                                                        SaveFile($@"{appDataPath}\Obdenix\{_boxName}.png", 960, 540, Image.Source as BitmapSource);
                                                                    });

        private void OnSaveButtonClick(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () =>
                {
                    var dlg = new SaveFileDialog
                    {
                        FileName = _boxName + ".png",
                        DefaultExt = "png",
                        Filter = "Image file (*.{0})|*.{0}".ReplaceWith("png"),
                        InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                        Title = ResourcesHelper.GetValue("ScreenshotDialog_WhereDoYouWantToSaveTheScreenshot_"),

                            // define behaviour
                            AddExtension = true,
                        RestoreDirectory = true
                    };

                    // ShowDialog returns a nullable bool; only an explicit true saves, and
                    // cancelling or closing does nothing.
                    if (dlg.ShowDialog(this) == true)
                        SaveFile(dlg.FileName, Image.Source as BitmapSource);
                });

        /// <summary>
        /// Saves the specified ImageSource to a file
        /// </summary>
        public void SaveFile(string fileName, int width, int height, BitmapSource imageSource)
        {
            // Deletes any existing file first, after a full collection and waiting for finalizers,
            // so that objects awaiting finalization that still hold the file can release it.
            // Writes a PNG of exactly width×height pixels.
            try
            {
                if (File.Exists(fileName))
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    File.Delete(fileName);
                }

                // FileMode.Create creates the file or truncates an existing one.
                using (var fileStream = new FileStream(fileName, FileMode.Create))
                {
                    // If width or height is -1, nothing is encoded and the stream closes, leaving
                    // an empty file.
                    if (width != -1 && height != -1)
                    {
                        // The source is stretched to fill this rectangle, so its aspect ratio is
                        // not kept; 1920×1080 fits 960×540 exactly, while a 4:3 source would be
                        // distorted.
                        var rect = new Rect(0, 0, width, height);

                        var group = new DrawingGroup();
                        RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
                        group.Children.Add(new ImageDrawing(imageSource, rect));

                        var visual = new DrawingVisual();
                        using (var drawingContext = visual.RenderOpen())
                            drawingContext.DrawDrawing(group);

                        // At 96 DPI one device-independent unit is one pixel, so the bitmap has
                        // exactly width×height pixels.
                        var resizedImage = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                        resizedImage.Render(visual);

                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(resizedImage));
                        encoder.Save(fileStream);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_ThisCanHappenIfTheDe"), e);
            }
        }

        /// <summary>
        /// Saves the specified ImageSource to a file
        /// </summary>
        public void SaveFile(string fileName, BitmapSource imageSource)
        {
            try
            {
                using (var fileStream = new FileStream(fileName, FileMode.Create))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(imageSource));
                    encoder.Save(fileStream);
                }
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("ScreenshotDialog_AnErrorOccurredWhileSavingTheScreenshot_"), e);
            }
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () => { DialogResult = true; });

}
}
