using Obdenix.Common.Logging;
using System;
using System.Windows;

namespace Obdenix.Runtime.Controls
{
	/// <summary>
	/// Represents a obdenix control, which uses a
	/// web engine to render embedded controls.
	/// </summary>
	/// <typeparam name="TBaseControl">
	/// The type of the base control which is used for
	/// the materialized object.
	/// </typeparam>
	public class BrowserBasedObdenixControl<TBaseControl> : ObdenixControl<TBaseControl> where TBaseControl : FrameworkElement
	{
		/// <summary>
		/// This method gets called by the <see cref="System.Windows.Markup.XamlReader"/>
		/// before any properties are initialized as specified in a <see cref="System.Windows.Markup.XamlReader.Load(System.Xml.XmlReader)"/>.
		/// </summary>
		public override void BeginInit()
		{
			// Failures are only logged, so base.BeginInit still runs and the control loads even if
			// the browser engine cannot start.
			try
			{
				// Check if Chromium engine could be used.
				ChromiumHelper.TryUseChromium();

				// The engine is initialised once per process. Its settings come from the current
				// page, and a missing link falls back to false or null.
				if (CefSharpHelper.IsInitialized == false)
				{
					CefSharpHelper.Initialize(new ObdenixCefSharpSettings(
						RuntimePage.Current?.ViewerEngine?.Obdenix?.Browser?.AllowAllCertificates ?? false,
						RuntimePage.Current?.ViewerEngine?.Obdenix?.Browser?.UserAgent,
						RuntimePage.Current?.ViewerEngine?.Obdenix?.Browser?.AllowCrossPlatformUsage ?? false,
						true));
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}

			base.BeginInit();
		}
	}
}
