/*
 * Runs a slideshow that cross-fades between two Image template parts on a timer and gives each
 * incoming image a randomized pan-and-zoom storyboard. The pipe-separated Source string is
 * resolved to project resources, and each one is loaded into an ImageSource. The packaged default
 * image is used when no id resolves or when an image fails to load, and the first image is then
 * shown. Start arms a DispatcherTimer whose ticks alternate which Image element fades in, while
 * Stop halts the timer and goes back to the first image. UpdateSource, Start, Stop and each tick
 * all take a one-slot SemaphoreSlim, and InitializeTemplate must run first because it creates the
 * list and the timer and fetches the parts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Image = System.Windows.Controls.Image;

namespace Obdenix.Designer.Controls
{
    internal class PhotoFrame : TemplateControl, IDisposable
    {
        /// <summary>
        /// Pack URI of an application resource image, used when no id in Source resolves to a
        /// resource or when a resolved image fails to load.
        /// </summary>
        public const string DefaultImage = "pack://application:,,,/Resources/Images/DefaultImage.png";

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
                nameof(Source),
                typeof(string),
                typeof(PhotoFrame),
                new PropertyMetadata(default(string), OnSourcePropertyChanged)
            );

        /// <summary>
        /// Seconds between image switches, default 10; it also sets each pan-and-zoom storyboard to
        /// run for Interval plus one second.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register(
                nameof(Interval),
                typeof(int),
                typeof(PhotoFrame),
                new PropertyMetadata(10, OnIntervalPropertyChanged)
            );

        /// <summary>
        /// One-slot async lock held for the whole body of UpdateSource, Start, Stop and each timer
        /// tick, so the image list is not rebuilt while a switch or restart is using it, even
        /// across the await in stream loading.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        private List<ImageSource> _images;
        private DispatcherTimer _imageSwitchTimer;

        /// <summary>
        /// Index into _images of the image the next switch will show. ShowFirstImage sets it to the
        /// image after 0 (wrapping to 0 for a single image) because image 0 is already displayed.
        /// </summary>
        private int _currentImageIndex;
        /// <summary>
        /// Which Image element currently shows the picture, 0 for Image1 and 1 for Image2;
        /// SwitchToNextImage flips it on every switch.
        /// </summary>
        private int _currentControlIndex;

        static PhotoFrame()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PhotoFrame),
                new FrameworkPropertyMetadata(typeof(PhotoFrame))
            );
        }

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PhotoFrame)d).OnSourceChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnSourceChanged(string oldValue, string newValue)
        {
            // Until the template is applied the parts, list and timer are not guaranteed to exist;
            // UpdateVisual applies the current value afterwards.
            if (TemplateApplied)
            {
                UpdateSource(newValue);
            }
        }

        public int Interval
        {
            get => (int)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        private static void OnIntervalPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PhotoFrame)d).OnIntervalChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void OnIntervalChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                UpdateInterval(newValue);
            }
        }

        protected Image Image1 { get; set; }
        protected Image Image2 { get; set; }
        protected Grid LayoutRoot { get; set; }

        protected Storyboard MoveStoryboardImage1 { get; set; }
        protected Storyboard MoveStoryboardImage2 { get; set; }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            Image1 = GetTemplateChild("Image1") as Image;
            Image2 = GetTemplateChild("Image2") as Image;
            LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;

            // The storyboards are looked up in LayoutRoot's resources, so LayoutRoot must be
            // found; AnimateImageWithKenBurnsEffect expects four DoubleAnimations in each, in the
            // order X, Y, ScaleX, ScaleY.
            MoveStoryboardImage1 = LayoutRoot.Resources["MoveStoryboardImage1"] as Storyboard;
            MoveStoryboardImage2 = LayoutRoot.Resources["MoveStoryboardImage2"] as Storyboard;

            _images = new List<ImageSource>();

            // The timer is created without a period; Start sets it from Interval before starting.
            _imageSwitchTimer = new DispatcherTimer();
            _imageSwitchTimer.Tick += OnImageSwitchTimerTick;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateSource(Source);
            UpdateInterval(Interval);
        }

        protected virtual async void UpdateSource(string source)
        {
            // The list is cleared only after the lock is taken, so a tick already running finishes
            // with the old list.
            await _semaphoreSlim.WaitAsync();

            try
            {
                _images.Clear();

                // For an empty or whitespace source the list stays empty and ShowFirstImage is
                // skipped, so the Image elements keep whatever they last showed.
                if (source.IsNullOrWhiteSpace())
                    return;

                var resources = new List<ResourceInfo>();

                // Splitting drops empty entries, so "a||b|" yields the ids "a" and "b"; ids for
                // which GetById returns null are skipped.
                foreach (var id in Source.Split(
                    new[] { '|' },
                    StringSplitOptions.RemoveEmptyEntries
                ))
                {
                    var resource = ObdenixProject.Package.Resources.GetById(id);

                    if (resource != null)
                    {
                        resources.Add(resource);
                    }
                }

                var converter = new ImageSourceConverter();

                // Ids were given but none resolved, so a single default image is shown.
                if (resources.Count == 0)
                {
                    var defaultImage = (ImageSource)converter.ConvertFromString(DefaultImage);

                    _images.Add(defaultImage);
                }
                else
                {
                    foreach (var resource in resources)
                    {
                        ImageSource image = null;

                        // A resource that fails to load puts the default image in its place, so
                        // the list keeps one entry per resolved resource in the same order.
                        try
                        {
                            if (resource.CanCreateImageDirectly)
                            {
                                image = resource.CreateImage();
                            }
                            else
                            {
                                // Used when the resource cannot build an image itself; the stream
                                // is disposed as soon as LoadFromStream returns.
                                using (var stream = await resource.GetStream())
                                {
                                    image = ImageHelper.LoadFromStream(stream);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(ex);

                            image = (ImageSource)converter.ConvertFromString(DefaultImage);
                        }

                        _images.Add(image);
                    }
                }

                if (_images.Count > 0)
                {
                    ShowFirstImage();
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
            finally
            {
                // Released in finally so a failure, or the early return on an empty source, does
                // not leave later callers waiting forever.
                _semaphoreSlim.Release();
            }
        }

        protected virtual void UpdateInterval(int interval)
        {
            // Values below 3, including 0 and negatives, are written back as 3; that write runs
            // this method again with 3, which matches neither branch. The running timer keeps its
            // period, because only Start reads Interval into it.
            if (interval < 3)
            {
                Interval = 3;
            }
            else if (interval == 0)
            {
                _imageSwitchTimer.Stop();
            }
        }

        public async void Start()
        {
            await _semaphoreSlim.WaitAsync();

            try
            {
                // Nothing starts when the list is empty; the first image begins its pan-and-zoom
                // now instead of waiting for the first tick.
                if (Interval > 0 && _images.Count > 0)
                {
                    _imageSwitchTimer.Interval = TimeSpan.FromSeconds(Interval);
                    _imageSwitchTimer.Start();

                    AnimateImageWithKenBurnsEffect(Image1);
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async void Stop()
        {
            await _semaphoreSlim.WaitAsync();

            try
            {
                _imageSwitchTimer.Stop();

                // Stopping returns to image 0 instead of pausing on the current image.
                ShowFirstImage();
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        protected virtual async void OnImageSwitchTimerTick(object sender, object e)
        {
            await _semaphoreSlim.WaitAsync();

            try
            {
                SwitchToNextImage();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        protected virtual void ShowFirstImage()
        {
            if (_images.Count == 0)
                return;

            // Both storyboards are stopped so no pan or zoom from an earlier run stays applied.
            MoveStoryboardImage1.Stop();
            MoveStoryboardImage2.Stop();

            Image1.Source = _images[0];
            Image1.Opacity = 1;

            Image2.Source = null;
            Image2.Opacity = 0;

            // With a single image the index wraps to 0, so SwitchToNextImage shows the same image
            // again.
            _currentImageIndex = 1 % _images.Count;
            // Image1 is the visible element again, so the next switch fades in Image2.
            _currentControlIndex = 0;

            AnimationHelper.FadeIn(Image1, 1000);
        }

        protected virtual void SwitchToNextImage()
        {
            if (_images.Count == 0)
                return;

            Image fadeOutControl;
            Image fadeInControl;

            // Example with three images after ShowFirstImage (index 1, control 0): the first tick
            // loads image 1 into Image2, the second loads image 2 into Image1, and the third wraps
            // to image 0 in Image2.
            if (_currentControlIndex == 0)
            {
                fadeOutControl = Image1;
                fadeInControl = Image2;

                _currentControlIndex = 1;
            }
            else
            {
                fadeOutControl = Image2;
                fadeInControl = Image1;

                _currentControlIndex = 0;
            }

            fadeInControl.Source = _images[_currentImageIndex];

            _currentImageIndex = (_currentImageIndex + 1) % _images.Count;

            // Both fades run for 2000 ms at the same time, giving a cross-fade; ShowFirstImage
            // uses a 1000 ms fade-in only.
            AnimationHelper.FadeIn(fadeInControl, 2000);
            AnimationHelper.FadeOut(fadeOutControl, 2000);

            AnimateImageWithKenBurnsEffect(fadeInControl);
        }

        protected virtual void AnimateImageWithKenBurnsEffect(Image image)
        {
            // The storyboard is chosen by which element is passed, so each Image has its own
            // motion that can be stopped on its own.
            var storyboard = (image == Image1)
                ? MoveStoryboardImage1
                : MoveStoryboardImage2;

            storyboard.Stop();

            if (Interval > 0)
            {
                // With the default Interval of 10 the motion lasts 11 seconds, and each child
                // animation gets the same duration.
                storyboard.Duration = new Duration(TimeSpan
                                                        .FromSeconds(Interval)
                                                        .Add(TimeSpan.FromSeconds(1)));

                var random = new Random();

                // TranslateTransform.X Animation
                var xAnimation = storyboard.Children[0] as DoubleAnimation;

                // Random.Next excludes its upper bound, so each offset falls between -50 and 49.
                xAnimation.To = random.Next(-50, 50);
                xAnimation.Duration = storyboard.Duration;

                Storyboard.SetTarget(xAnimation, image);

                // TranslateTransform.Y Animation
                var yAnimation = storyboard.Children[1] as DoubleAnimation;

                yAnimation.To = random.Next(-50, 50);
                yAnimation.Duration = storyboard.Duration;

                Storyboard.SetTarget(yAnimation, image);

                // ScaleTransform.ScaleX Animation
                var from = random.Next(1100, 1500) / 1000d;
                var to = random.Next(1100, 1500) / 1000d;

                var scaleXAnimation = storyboard.Children[2] as DoubleAnimation;

                scaleXAnimation.From = from;
                scaleXAnimation.To = to;
                scaleXAnimation.Duration = storyboard.Duration;

                Storyboard.SetTarget(scaleXAnimation, image);

                // ScaleTransform.ScaleY Animation
                var scaleYAnimation = storyboard.Children[3] as DoubleAnimation;

                scaleYAnimation.From = @from;
                scaleYAnimation.To = to;
                scaleYAnimation.Duration = storyboard.Duration;

                Storyboard.SetTarget(scaleYAnimation, image);

                storyboard.Begin();
            }
        }

        public void Dispose()
        {
            // The timer exists only after InitializeTemplate, hence the null check; unhooking Tick
            // removes the timer's reference to this control.
            if (_imageSwitchTimer != null)
            {
                _imageSwitchTimer.Stop();
                _imageSwitchTimer.Tick -= OnImageSwitchTimerTick;
            }

            _semaphoreSlim?.Dispose();
        }
    }
}
