/*
 * Shows an image as the grid's background. When the resource property changes, the image is loaded
 * from a pack URI or from the resource's stream, and the bundled default image is used if loading
 * fails. The image is then wrapped in an ImageBrush whose stretch and opacity come from the two
 * plain properties.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obdenix.Designer.Controls
{
	class LiveTileGrid : Grid
	{
		public LiveTileInfoTransitionEffects TransitionEffect { get; set; }

		#region BackgroundImageOpacity

		/// <summary>
		/// A plain CLR property that is read only when the resource changes, so set it before
		/// assigning BackgroundImageResource or the new value waits for the next resource change.
		/// </summary>
		public double BackgroundImageOpacity { get; set; }

		#endregion


		#region BackgroundImageStretch

		/// <summary>
		/// Read at the same moment as the opacity, so the same ordering rule applies.
		/// </summary>
		public BackgroundImageStretches BackgroundImageStretch { get; set; }

		#endregion

		#region BackgroundImageResource

		public ResourceInfo BackgroundImageResource
		{
			get { return (ResourceInfo)GetValue(BackgroundImageResourceProperty); }
			set { SetValue(BackgroundImageResourceProperty, value); }
		}

		public static readonly DependencyProperty BackgroundImageResourceProperty =
			DependencyProperty.Register("BackgroundImageResource", typeof(ResourceInfo), typeof(LiveTileGrid), new PropertyMetadata(null, OnBackgroundImageResourceChanged));

		private static void OnBackgroundImageResourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((LiveTileGrid)d).OnBackgroundImageResourceChanged((ResourceInfo)e.OldValue, (ResourceInfo)e.NewValue);
		}

		/// <summary>
		/// Because this is async void, the brush is assigned only after the stream await finishes,
		/// and errors while building the brush are logged rather than thrown.
		/// </summary>
		protected virtual async void OnBackgroundImageResourceChanged(ResourceInfo oldValue, ResourceInfo newValue)
		{
			ResourceInfo resource = newValue;
			ImageSource source = null;

			try
			{
				// A null resource or Path throws here and ends in the catch below, so the default
				// image is shown.
				if (resource.Path.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
				{
					source = new BitmapImage(new Uri(resource.Path, UriKind.Absolute));
				}
				else
				{
					using (var stream = await resource.GetStream(CancellationToken.None))
					{
						var imageSource = new BitmapImage();
						imageSource.BeginInit();
						// OnLoad makes EndInit read the whole stream into memory, so the bitmap
						// stays usable after the using block disposes the stream.
						imageSource.CacheOption = BitmapCacheOption.OnLoad;
						imageSource.StreamSource = stream;
						imageSource.EndInit();

						source = imageSource;
					}
				}
			}
			catch (Exception)
			{
				source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/DefaultImage.png", UriKind.Absolute));
			}

			try
			{
				if (BackgroundImageStretch == BackgroundImageStretches.Fill)
				{
					Background = new ImageBrush { ImageSource = source, Stretch = Stretch.Fill, Opacity = BackgroundImageOpacity };
				}
				else
				{
					// Any value other than Fill draws the image at its natural size, pinned to the
					// top-left corner.
					Background = new ImageBrush { ImageSource = source, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top, Stretch = Stretch.None, Opacity = BackgroundImageOpacity };
				}
			}
			catch (Exception exception)
			{
				Helpers.LogHelper.Error(exception);
			}
		}

		#endregion
	}
}
