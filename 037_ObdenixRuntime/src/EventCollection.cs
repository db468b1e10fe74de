/*
 * Parses an "Events" element into Event objects, reading only direct children whose local name is
 * exactly "Event", and looks one up by Name.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class EventCollection : DataCollection<Event>
{
	public Event this[string name] => GetByStringSelector(name, (Event c) => c.Name);

	public static EventCollection FromXml(XElement element)
	{
		element.ThrowIfNameAndTypeIsNotValid("Events");
		EventCollection eventCollection = new EventCollection();
		foreach (XElement item in element.Elements())
		{
			if (item.Name.LocalName.Equals("Event", StringComparison.Ordinal))
			{
				eventCollection.Add(Event.FromXml(item));
			}
		}
		return eventCollection;
	}
}
