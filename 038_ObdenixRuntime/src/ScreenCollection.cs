/*
 * Reads a Screens XML element into an ordered list of screens, skipping child elements with other
 * names. The collection Duration starts at ten seconds and is replaced only by a nonzero Duration
 * attribute, so a zero or missing value keeps the default.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
	internal class ScreenCollection : DataCollection<Screen>
	{
		public ScreenCollection()
		{
			Duration = TimeSpan.FromSeconds(10d);
		}

		public string Title { get; set; }

		public TimeSpan Duration { get; set; }

		#region Xml

		public static ScreenCollection FromXml(XElement element)
		{
			element.ThrowIfNameAndTypeIsNotValid("Screens");

			ScreenCollection screens = new ScreenCollection();

			TimeSpan screenCollectionDuration = element.AttributeValueOrDefault("Duration", TimeSpan.Zero);
			if (screenCollectionDuration != TimeSpan.Zero)
				screens.Duration = screenCollectionDuration;

			foreach (XElement el in element.Elements())
			{
				if (el.Name.LocalName.Equals("Screen", StringComparison.Ordinal)) screens.Add(Screen.FromXml(el));
			}

			return screens;
		}

		#endregion
	}
}
