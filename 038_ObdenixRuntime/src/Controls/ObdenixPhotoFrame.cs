/*
 * A slideshow control that cross-fades between two Image elements and slowly pans and zooms
 * whichever one is showing. Source holds a '|'-separated list; UpdateSource resolves each entry
 * through the resource manager, registers this control for its callbacks and seeds _images with a
 * null placeholder per ID. Each UpdateResourceAsync callback decodes a stream into a frozen
 * bitmap, and once no placeholder is left the first image is shown. A DispatcherTimer then calls
 * SwitchToNextImage every Interval seconds, alternating which Image fades in, under the same async
 * lock that UpdateSource takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls
{
	public class ObdenixPhotoFrame : ObdenixControl<Grid>, IResourceItem
	{
		public string Source
		{
			get { return (string)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public static readonly DependencyProperty SourceProperty
		= DependencyProperty.Register("Source", typeof(string), typeof(ObdenixPhotoFrame), new PropertyMetadata(null, OnSourcePropertyChanged));

		private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ObdenixPhotoFrame)d).OnSourceChanged((string)e.OldValue, (string)e.NewValue);
		}

		protected virtual void OnSourceChanged(string oldValue, string newValue)
		{
			// Changes made before the template exists are not applied here; UpdateVisual applies
			// the current Source and Interval instead.
			if (TemplateApplied)
			{
				UpdateSource(newValue);
			}
		}

		public int Interval
		{
			get { return (int)GetValue(IntervalProperty); }
			set { SetValue(IntervalProperty, value); }
		}

		public static readonly DependencyProperty IntervalProperty
			= DependencyProperty.Register("Interval", typeof(int), typeof(ObdenixPhotoFrame), new PropertyMetadata(10, OnIntervalPropertyChanged));

		private static void OnIntervalPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ObdenixPhotoFrame)d).OnIntervalChanged((int)e.OldValue, (int)e.NewValue);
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

		/// <summary>
		/// UpdateSource and timer ticks both hold this lock, so the list of images is not cleared
		/// partway through a switch.
		/// </summary>
		private readonly AsyncLock _lock = new AsyncLock();

		private List<string> _resourceIDs;

		private Dictionary<string, ImageSource> _images;

		/// <summary>
		/// Position, in _images enumeration order, of the image the next switch will show; it wraps
		/// modulo the image count.
		/// </summary>
		private int _currentImageIndex = 0;

		/// <summary>
		/// When 0, the next switch shows Image2 and hides Image1; each switch flips it.
		/// </summary>
		private int _currentControlIndex = 0;

		private DispatcherTimer _imageSwitchTimer;

		public ObdenixPhotoFrame() => DefaultStyleKey = typeof(ObdenixPhotoFrame);

		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();

			Image1 = GetTemplateChild("Image1") as Image;
			Image2 = GetTemplateChild("Image2") as Image;
			LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;

			MoveStoryboardImage1 = LayoutRoot.Resources["MoveStoryboardImage1"] as Storyboard;
			MoveStoryboardImage2 = LayoutRoot.Resources["MoveStoryboardImage2"] as Storyboard;
			_resourceIDs = new List<string>();
			_images = new Dictionary<string, ImageSource>();
			_imageSwitchTimer = new DispatcherTimer();
			_imageSwitchTimer.Tick += OnImageSwitchTimerTick;
			// Detaching first keeps a repeated template application from attaching the handlers
			// twice.
			Loaded -= OnFrameLoaded;
			Loaded += OnFrameLoaded;
			Unloaded -= OnFrameUnloaded;
			Unloaded += OnFrameUnloaded;
		}

		/// <summary>
		/// Loading restarts the timer and unloading stops it, so a frame that is off screen does
		/// not keep switching.
		/// </summary>
		private void OnFrameLoaded(object sender, RoutedEventArgs e) => UpdateInterval(Interval);

		private void OnFrameUnloaded(object sender, RoutedEventArgs e) => _imageSwitchTimer?.Stop();

		protected override void UpdateVisual()
		{
			base.UpdateVisual();

			UpdateSource(Source);
			UpdateInterval(Interval);
		}

		#region IResourceItem Members
		protected virtual async void UpdateSource(string source)
		{
			try
			{
				using (await _lock.LockAsync())
				{
					var resourceManager = RuntimePage.Current.ViewerEngine.ResourceManager;

					// Old images and callback registrations are dropped before the new list is
					// built.
					_images.Clear();

					if (_resourceIDs.Count > 0)
					{
						foreach (string resourceId in _resourceIDs)
						{
							resourceManager.UnregisterItemForCallback(resourceId, this);
						}

						_resourceIDs.Clear();
					}

					if (!source.IsNullOrWhiteSpace())
					{
                        Resource resource;
						List<Resource> newResources = new List<Resource>();

						// Empty segments are dropped, so "a||b" yields two entries.
						string[] urls = Source.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
						if (urls != null && urls.Length > 0)
						{
							// The first entry alone decides the mode: if it is a resource ID,
							// every entry is looked up by ID and anything that is not a
							// FileResource is skipped; otherwise every entry is treated as a path.
							if (Resource.IsResourceID(urls[0]))
							{
								foreach (var urlEntry in urls)
								{
									var itemResource = resourceManager.GetResourceByID(urlEntry);
									if (itemResource is FileResource)
										newResources.Add(itemResource);
								}
							}
							else
							{
								foreach (string url in urls)
								{
									// Check if AppData is used
									string relativeResoucePath = UriSchemeHelper.ConvertAppDataSchemeToRelativeResourcePath(url);
									// The path is resolved against a fixed resources base URI to
									// form the resource identifier.
									Uri resourcePathUri = new Uri(new Uri("ts-pbmxdata://resources/"), relativeResoucePath);

									FileResource fileResource = new FileResource(resourcePathUri.ToString());
									// When no matching resource is found, the new instance is
									// added to the manager.
									if (!resourceManager.TryGetOrUseNewInstance(fileResource, out resource))
									{
										resourceManager.AddResource(resource);
									}

									if (resource is FileResource)
										newResources.Add(resource);
								}
							}
						}

						foreach (var resourceEntry in newResources)
						{
							ResourceCallbackOptions callbackOptions = ResourceCallbackOptions.Default;
							resourceManager.RegisterItemForCallback(resourceEntry.ID, this, callbackOptions);

							// A duplicate ID is registered again but keeps a single slot in
							// _images, so it appears only once in the rotation.
							if (!_resourceIDs.Contains(resourceEntry.ID))
							{
								_resourceIDs.Add(resourceEntry.ID);
								_images.Add(resourceEntry.ID, null);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		protected virtual void UpdateInterval(int interval)
		{
			if (_imageSwitchTimer == null) return;

			// Values below 3 are raised to 3 through the property, which re-enters
			// OnIntervalChanged and starts the timer; for example, 1 becomes 3 seconds.
			if (interval < 3)
			{
				Interval = 3;
			}
			else if (interval > 0)
			{
				_imageSwitchTimer.Interval = TimeSpan.FromSeconds(interval);
				_imageSwitchTimer.Start();
			}
			else
			{
				_imageSwitchTimer.Stop();
			}
		}

		public bool HasResourceIDChanged()
		{
			// Always false.
			return false;
		}

		public async Task UpdateResourceAsync(Resource resource)
		{
			// OnLoad caches the whole image when EndInit runs, and freezing makes the bitmap
			// usable from other threads.
			var image = new BitmapImage();
			image.BeginInit();
			image.StreamSource = await resource.GetStreamAsync();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.EndInit();
			if (image.CanFreeze)
				image.Freeze();

			// IDs no longer in _images, for example after a Source change, are ignored; the first
			// image appears only once every slot holds a bitmap.
			if (_images.ContainsKey(resource.ID))
				_images[resource.ID] = image;

			// wenn alle Images vorhanden sind, 1.Bild anzeigen...
			if (!_images.Values.Any(v => v == null))
				SwitchToNextImage();
		}

		protected virtual async void OnImageSwitchTimerTick(object sender, object e)
		{
			try
			{
				using (await _lock.LockAsync())
				{
					SwitchToNextImage();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		protected virtual void SwitchToNextImage()
		{
			// With no images nothing changes, including the control index.
			if (_images.Count == 0) return;

			Image image = null;
			Image visibleImage = null;
			if (_currentControlIndex == 0)
			{
				image = Image1;
				visibleImage = Image2;
				_currentControlIndex = 1;
			}
			else
			{
				image = Image2;
				visibleImage = Image1;
				_currentControlIndex = 0;
			}
			int imageCount = 0;
			// The dictionary is walked to its _currentImageIndex-th value; with three images and
			// index 2 the third is shown and the index wraps to 0.
			foreach (var val in _images.Values)
			{
				if (imageCount++ == _currentImageIndex)
				{
					visibleImage.Source = val;
					break;
				}
			}

			_currentImageIndex = (++_currentImageIndex) % _images.Count;

			// The Image that just received a source fades in while the other fades out.
			AnimationHelper.FadeIn(visibleImage, 2000, 0);
			AnimationHelper.FadeOut(image, 2000, 0);

			// Only the incoming image gets the pan and zoom.
			AnimateImageWithKenBurnsEffect(visibleImage);
		}

		protected virtual void AnimateImageWithKenBurnsEffect(Image image)
		{
			// Each Image has its own storyboard, so restarting one does not disturb the image
			// fading out.
			Storyboard storyboard = image == Image1 ?
				this.MoveStoryboardImage1 :
				this.MoveStoryboardImage2;

			storyboard.Stop();
			if (Interval > 0)
			{
				// The motion lasts Interval plus one second, so it runs past the next tick; an
				// Interval of 10 gives 11 seconds.
				storyboard.Duration = new Duration(TimeSpan.FromSeconds(Interval).Add(TimeSpan.FromSeconds(1)));

				Random random = new Random();

				// Children 0 and 1 get random end offsets from -50 to 49 and are retargeted at
				// this image.
				DoubleAnimation dbXAnimation = storyboard.Children[0] as DoubleAnimation;
				dbXAnimation.To = random.Next(-50, 50);
				dbXAnimation.Duration = storyboard.Duration;
				Storyboard.SetTarget(dbXAnimation, image);

				DoubleAnimation dbYAnimation = storyboard.Children[1] as DoubleAnimation;
				dbYAnimation.To = random.Next(-50, 50);
				dbYAnimation.Duration = storyboard.Duration;
				Storyboard.SetTarget(dbYAnimation, image);

				// Next(1100, 1500) / 1000 yields a scale from 1.1 to 1.499; both axes share from
				// and to, so the aspect ratio is kept.
				double from = (double)random.Next(1100, 1500) / 1000d;
				double to = (double)random.Next(1100, 1500) / 1000d;

				DoubleAnimation dbScaleXAnimation = storyboard.Children[2] as DoubleAnimation;
				dbScaleXAnimation.From = from;
				dbScaleXAnimation.To = to;
				dbScaleXAnimation.Duration = storyboard.Duration;
				Storyboard.SetTarget(dbScaleXAnimation, image);

				DoubleAnimation dbScaleYAnimation = storyboard.Children[3] as DoubleAnimation;
				dbScaleYAnimation.From = from;
				dbScaleYAnimation.To = to;
				dbScaleYAnimation.Duration = storyboard.Duration;
				Storyboard.SetTarget(dbScaleYAnimation, image);

				storyboard.Begin();
			}
		}
		#endregion
	}
}
