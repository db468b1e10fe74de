namespace Obdenix.Runtime.RuntimePageControls.Components;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

/// <summary>
/// Interaction logic for DisplayImageOrIcon.xaml.
/// </summary>
public partial class DisplayImageOrIcon
{
	/// <summary>
	/// Identifies the <see cref="Source"/> dependency property.
	/// </summary>
	public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
		nameof(Source),
		typeof(object),
		typeof(DisplayImageOrIcon),
		new PropertyMetadata(string.Empty, OnSourcePropertyChanged, CoerceIcon));
	
	/// <summary>
	/// Identifies the <see cref="IconWidth"/> dependency property.
	/// </summary>
	public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register(
		nameof(IconWidth),
		typeof(double),
		typeof(DisplayImageOrIcon),
		new PropertyMetadata(18d));

	/// <summary>
	/// Identifies the <see cref="IconHeight"/> dependency property.
	/// </summary>
	public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register(
		nameof(IconHeight),
		typeof(double),
		typeof(DisplayImageOrIcon),
		new PropertyMetadata(18d));
	
	/// <summary>
	/// Gets or sets the source property.
	/// </summary>
	public object Source
	{
		get => GetValue(SourceProperty);

		set => SetValue(SourceProperty, value);
	}
	
	public double IconWidth
	{
		get { return (double)GetValue(IconWidthProperty); }
		set { SetValue(IconWidthProperty, value); }
	}
	
	public double IconHeight
	{
		get { return (double)GetValue(IconHeightProperty); }
		set { SetValue(IconHeightProperty, value); }
	}
	
	/// <summary>
	/// Coerces the <see cref="Source"/> value.
	/// </summary>
	private static object CoerceIcon(DependencyObject d, object value)
	{
		return value;
	}
	
	/// <summary>
	/// Handles the <see cref="Source"/> property changed event 
	/// </summary>
	/// <param name="d">The target that defines this dependency property.</param>
	/// <param name="e">Additional data about the event.</param>
	private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((DisplayImageOrIcon)d).OnSourceChanged(e.OldValue, e.NewValue);
	}

	/// <summary>
	/// Handles the <see cref="Source"/> property changed event 
	/// </summary>
	/// <param name="oldValue">The old value of <see cref="Source"/> property.</param>
	/// <param name="newValue">The new value of <see cref="Source"/> property.</param>
	protected virtual void OnSourceChanged(object oldValue, object newValue)
	{
		// This compares references, so a new but equal string still triggers an update.
		if (oldValue != newValue)
		{
			UpdateSource(newValue);
		}
	}

	public DisplayImageOrIcon()
	{
		InitializeComponent();
		// Applies the default empty string once, which shows neither element; the change callback
		// does not run for the default value.
		UpdateSource(Source);
	}
	
	/// <summary>
	/// Both elements are collapsed first, so only the element matching the new value is shown.
	/// </summary>
	private void UpdateSource(object source)
	{
		Image.Visibility = Visibility.Collapsed;
		Icon.Visibility = Visibility.Collapsed;

		switch (source)
		{
			case BitmapImage bitmapImage:
				Image.Source = bitmapImage;
				Image.Visibility = Visibility.Visible;
				break;
			case string image:
				if (image.IsNotNullOrEmpty())
				{
					// Only .png and .jpeg endings, matched case-sensitively, are loaded as images;
					// ".jpg" and other names are treated as icon names.
					if (image.EndsWith(".png") || image.EndsWith(".jpeg"))
					{
						// Bare names are made pack-relative to the designer assembly; the doubled
						// slash is collapsed, so "/a.png" becomes
						// "/Obdenix.Designer;component/a.png".
						var uri = image.StartsWith("/Obdenix.Designer;component")
							          ? new Uri(image, UriKind.Relative)
							          : new Uri(("/Obdenix.Designer;component/" + image).Replace("//", "/"), UriKind.Relative);
						
						Image.Source = new BitmapImage(uri);
						Image.Visibility = Visibility.Visible;
					}
					else if (!image.StartsWith("#:"))
					{
						var iconName = image;

						if (iconName.StartsWith("/Obdenix.Designer;component"))
						{
							// The prefix with its trailing slash is removed so the icon control
							// receives the bare icon name.
							iconName = iconName.Replace("/Obdenix.Designer;component/", string.Empty);
						}

						Icon.Icon = iconName;
						Icon.Visibility = Visibility.Visible;
					}
				}

				break;
		}
	}
}
