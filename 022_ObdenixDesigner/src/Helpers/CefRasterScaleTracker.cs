using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using CefSharp.Wpf;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Holds one embedded CEF surface at the device pixel density it is actually displayed at.
///
/// The required density is the ZoomAndPanControl.ContentScale multiplied by the display's
/// horizontal DPI scale (DpiScaleX), clamped between 1 and MaxRasterScale. It follows changes
/// of the content scale and is re-evaluated whenever the owner is loaded.
///
/// The change is re-applied only when it reaches MinRelevantStep, so small re-measurements
/// do not notify the browser over and over.
/// </summary>
internal sealed class CefRasterScaleTracker
{
	private const double MaxRasterScale = 3.0;

	/// <summary>
	/// Below this change the rasterized surface is indistinguishable from the current one.
	/// </summary>
	private const double MinRelevantStep = 0.05;

	private readonly FrameworkElement _owner;

	private readonly Func<ChromiumWebBrowser> _browserAccessor;

	private ZoomAndPanControl _zoomControl;

	private DependencyPropertyDescriptor _contentScaleDescriptor;

	private bool _loadedHooked;

	private double _appliedScale;

	private ChromiumWebBrowser _pendingBrowser;

	public CefRasterScaleTracker(FrameworkElement owner, Func<ChromiumWebBrowser> browserAccessor)
	{
		_owner = owner ?? throw new ArgumentNullException("owner");
		_browserAccessor = browserAccessor ?? throw new ArgumentNullException("browserAccessor");
	}

	public void Attach()
	{
		// Attach also runs on every Loaded, so the old zoom subscription is dropped first to avoid
		// duplicate handlers.
		DetachZoomSubscription();
		if (!_loadedHooked)
		{
			_owner.Loaded += OnOwnerLoaded;
			_loadedHooked = true;
		}
		// The zoom ancestor is looked up again each time because the owner may have been
		// re-parented since the last Loaded.
		_zoomControl = FindAncestor<ZoomAndPanControl>(_owner);
		if (_zoomControl != null)
		{
			_contentScaleDescriptor = DependencyPropertyDescriptor.FromProperty(ZoomAndPanControl.ContentScaleProperty, typeof(ZoomAndPanControl));
			_contentScaleDescriptor?.AddValueChanged(_zoomControl, OnScaleSourceChanged);
		}
		Update();
	}

	public void Detach()
	{
		DetachZoomSubscription();
		UnhookInitialization();
		if (_loadedHooked)
		{
			_owner.Loaded -= OnOwnerLoaded;
			_loadedHooked = false;
		}
	}

	private void OnOwnerLoaded(object sender, RoutedEventArgs e)
	{
		Attach();
	}

	private void DetachZoomSubscription()
	{
		if (_contentScaleDescriptor != null && _zoomControl != null)
		{
			_contentScaleDescriptor.RemoveValueChanged(_zoomControl, OnScaleSourceChanged);
		}
		_contentScaleDescriptor = null;
		_zoomControl = null;
	}

	private void OnScaleSourceChanged(object sender, EventArgs e)
	{
		Update();
	}

	private void Update()
	{
		ChromiumWebBrowser browser = _browserAccessor();
		if (browser == null || browser.IsDisposed)
		{
			return;
		}
		// Without a zoom ancestor the content scale counts as 1. Example: ContentScale 1.5 ×
		// DpiScaleX 1.25 = 1.875.
		double rasterScale = (_zoomControl?.ContentScale ?? 1.0) * VisualTreeHelper.GetDpi(_owner).DpiScaleX;
		// A NaN, infinite or non-positive product leaves the current scale in place.
		if (double.IsNaN(rasterScale) || double.IsInfinity(rasterScale) || rasterScale <= 0.0)
		{
			return;
		}
		// Clamped to 1..3, so 0.5 becomes 1.0 and 4.2 becomes 3.0.
		rasterScale = Math.Min(Math.Max(rasterScale, 1.0), 3.0);
		// _appliedScale starts at 0, so the first valid result always passes this check, since it
		// is at least 1.
		if (Math.Abs(rasterScale - _appliedScale) < 0.05)
		{
			return;
		}
		// Recorded before the browser is initialized, so later comparisons use the pending value.
		_appliedScale = rasterScale;
		if (browser.IsBrowserInitialized)
		{
			browser.NotifyDpiChange((float)rasterScale);
		}
		else
		{
			HookInitialization(browser);
		}
	}

	/// <summary>
	/// NotifyDpiChange is only sent to an initialized browser; a scale change that lands while
	/// the browser is still initializing is applied once the browser reports that it is initialized.
	/// </summary>
	private void HookInitialization(ChromiumWebBrowser browser)
	{
		// Only one browser is watched at a time; a new browser replaces the previous subscription.
		if (_pendingBrowser != browser)
		{
			UnhookInitialization();
			_pendingBrowser = browser;
			browser.IsBrowserInitializedChanged += OnBrowserInitializedChanged;
		}
	}

	private void UnhookInitialization()
	{
		if (_pendingBrowser != null)
		{
			_pendingBrowser.IsBrowserInitializedChanged -= OnBrowserInitializedChanged;
			_pendingBrowser = null;
		}
	}

	private void OnBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		ChromiumWebBrowser browser = _pendingBrowser;
		if (browser != null && browser.IsBrowserInitialized)
		{
			UnhookInitialization();
			// Only a pending scale above 1.05 is sent once initialization completes.
			if (!browser.IsDisposed && !(_appliedScale <= 1.05))
			{
				browser.NotifyDpiChange((float)_appliedScale);
			}
		}
	}

	private static T FindAncestor<T>(DependencyObject start) where T : DependencyObject
	{
		// The search starts at the parent, so the start element itself never matches.
		for (DependencyObject parent = VisualTreeHelper.GetParent(start); parent != null; parent = VisualTreeHelper.GetParent(parent))
		{
			if (parent is T result)
			{
				return result;
			}
		}
		return null;
	}
}
