using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;
using Obdenix.Common.DataReload;
using static Obdenix.Runtime.UriSchemeHelper;

namespace Obdenix.Runtime
{
	/// <summary>
	/// A single screen read from the project file: its view XAML, styles, timers, groups and reload
	/// settings.
	/// </summary>
	internal class Screen
	{
		public bool IsEnabled { get; set; }

		public string Title { get; set; }

		public string View { get; set; }

		public FrameworkElementTransitions Transition { get; set; }

		public TimeSpan Duration { get; set; }

		public GroupCollection Groups { get; set; }

		public TimerCollection Timers { get; set; }

		public StyleCollection Styles { get; set; }

		public string ActivationScript { get; set; }

		public ScreenReloadState ReloadState { get; set; }
		public string ScheduleDataJson { get; set; }

		public Screen()
		{
			Title = string.Empty;
			View = string.Empty;
			Groups = new GroupCollection();
			Timers = new TimerCollection();
			Styles = new StyleCollection();
			ActivationScript = string.Empty;
			ReloadState = ScreenReloadState.OnScreenOpening;
			ScheduleDataJson = string.Empty;
		}

		#region Xml

		/// <summary>
		/// Attributes that are missing fall back to the defaults shown; an unknown child element is
		/// ignored.
		/// </summary>
		public static Screen FromXml(XElement element)
		{
			element.ThrowIfNameAndTypeIsNotValid("Screen");

			Screen screen = new Screen
			{
				IsEnabled = element.AttributeValueOrDefault("IsEnabled", true),
				Title = element.AttributeValueOrDefault("Title", string.Empty),
				Duration = element.AttributeValueOrDefault("Duration", TimeSpan.Zero),
				ReloadState =
					element.AttributeValueOrDefault("ScreenReloadState", ScreenReloadState.OnScreenOpening),
				ScheduleDataJson = element.AttributeValueOrDefault("ScheduleDataJson", string.Empty),
				ActivationScript = element.AttributeValueOrDefault("ActivationScript", string.Empty),
				Transition =
					element.AttributeValueOrDefault("Transition", FrameworkElementTransitions.FadeOver)
			};

#pragma warning disable WPF0041

			foreach (XElement el in element.Elements())
			{
				if (el.Name.LocalName.Equals("View", StringComparison.Ordinal))
				{
					// View stores the raw inner XML of the View element, and the styles are parsed
					// from it separately.
					screen.View =
						string.Concat(el.Nodes().Select(x => x.ToString()).ToArray());
					// Styles are taken from the children of the first child of the first child of
					// View; if View has fewer than two levels of nested elements, no styles are read.
					foreach (var child in (((el.FirstNode as XElement)?.FirstNode as XElement)?.Elements() ?? Enumerable.Empty<XElement>())
					             .Where(x => x.Name.LocalName.Equals("Style", StringComparison.Ordinal)))
					{
						var content = child.ToString();

						// Custom URI schemes are rewritten to local paths only when a ObdenixID
						// is set in ObjectContext; otherwise the content is parsed unchanged.
						if (content.Contains("ts-pbmxdata://"))
						{
							var obdeNixID = ObjectContext.Get("ObdenixID", string.Empty);
							if (obdeNixID.IsNotNullOrEmpty())
							{
								content = ConvertPbmxDataSchemeToLocalFolderInUriStyle(content, obdeNixID);
							}
						}
						if (content.Contains("~CF://"))
						{
							var obdeNixID = ObjectContext.Get("ObdenixID", string.Empty);
							if (obdeNixID.IsNotNullOrEmpty())
							{
								content = GettingCustomFontUrlBasedOnSetFontFamily(content, obdeNixID);
							}
						}

						// If the XAML is not a Style, style is null, and the entry is still added. A
						// style without a Key (keyed by its target type) is added without a name.
						var style = XamlReader.Parse(content) as Style;
						screen.Styles.Add(new ScreenStyle(
							child.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("Key", StringComparison.Ordinal))
								?.Value, style, content));
					}
				}
				else
				{
					if (el.Name.LocalName.Equals("Timers", StringComparison.Ordinal))
						screen.Timers = TimerCollection.FromXml(el);
					else if (el.Name.LocalName.Equals("Groups", StringComparison.Ordinal)) screen.Groups = GroupCollection.FromXml(el);
				}
			}

#pragma warning restore WPF0041

			// always provide timers instance
			if (screen.Timers == null)
				screen.Timers = new TimerCollection();

			return screen;
		}

		#endregion
	}
}
