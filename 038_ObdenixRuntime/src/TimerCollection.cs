/*
 * Builds a list of timers from a Timers XML element. Each Timer child is read in document order,
 * and children with other names are ignored.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{

	internal class TimerCollection : DataCollection<Timer>
	{
		#region XML (De)Serialization

		public static TimerCollection FromXml(XElement element)
		{
			element.ThrowIfNameAndTypeIsNotValid("Timers");

			TimerCollection timers = new TimerCollection();

			foreach (XElement el in element.Elements())
			{
				if (el.Name.LocalName.Equals("Timer", StringComparison.Ordinal)) timers.Add(Timer.FromXml(el));
			}

			return timers;
		}

		#endregion
	}
}
