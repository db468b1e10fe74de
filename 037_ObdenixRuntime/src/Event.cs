/*
 * Describes a named event with script text, built from an "Event" element whose missing Name or
 * Script attributes become empty strings.
 */
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class Event
{
	public const string RefreshedEventName = "Refreshed";

	public string Name { get; set; }

	public string Script { get; set; }

	public string ScriptFuncName { get; set; }

	public static Event FromXml(XElement element)
	{
		element.ThrowIfNameAndTypeIsNotValid("Event");
		return new Event
		{
			Name = element.AttributeValueOrDefault("Name", string.Empty),
			Script = element.AttributeValueOrDefault("Script", string.Empty)
		};
	}
}
