/*
 * Runs CefSharp's global startup, cookie deletion and shutdown on the WPF application dispatcher,
 * and records whether Cef.Initialize succeeded in IsInitialized.
 */
using System.Windows;
using System.Windows.Threading;
using CefSharp;

namespace Obdenix.Designer.Helpers;

public static class CefSharpHelper
{
	internal static bool IsInitialized { get; private set; }

	internal static void Initialize(ObdenixCefSharpSettings settings)
	{
		// Invoke blocks until the delegate finishes, so a background caller sees IsInitialized
		// already set on return.
		Application.Current.Dispatcher.Invoke(delegate
		{
			IsInitialized = Cef.Initialize(settings);
		});
	}

	internal static void ClearCookies()
	{
		Application.Current.Dispatcher.Invoke(delegate
		{
			ICookieManager globalCookieManager = Cef.GetGlobalCookieManager();
			globalCookieManager?.DeleteCookies("", "");
		});
	}

	internal static void Shutdown()
	{
		Application.Current.Dispatcher.Invoke(delegate
		{
			Cef.Shutdown();
		});
	}
}
