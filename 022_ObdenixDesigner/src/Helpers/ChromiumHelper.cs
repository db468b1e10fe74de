/*
 * Checks that the CefSharp core assembly can be loaded, and shows HTML in a browser by turning it
 * into a data URI address.
 */
using System;
using System.IO;
using System.Reflection;
using CefSharp.Wpf;
using CefSharp.Web;

namespace Obdenix.Designer.Helpers;

public static class ChromiumHelper
{
	public static void TryUseChromium()
	{
		try
		{
			// Any load failure is rethrown as FileNotFoundException with a localized message,
			// keeping the original exception as inner.
			Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + "\\CefSharp.Core.dll");
		}
		catch (Exception inner)
		{
			throw new FileNotFoundException(ResourcesHelper.GetValue("ChromiumHelper_C_PackagesMissing_PleaseInstallTheFileUnderTheFollowingLink_"), inner);
		}
	}

	public static void SetAddressWithDataUriString(ChromiumWebBrowser browser, string html)
	{
		// A null browser or null or empty HTML leaves the address unchanged.
		if (browser != null && !StringExtensions.IsNullOrEmpty(html))
		{
			string address = new HtmlString(html).ToDataUriString();
			browser.Address = address;
		}
	}
}
