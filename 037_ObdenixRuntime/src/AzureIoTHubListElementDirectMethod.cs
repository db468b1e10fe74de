/*
 * Holds one configured direct method: its hub method name, its script text read from XML, and the
 * script function name that setup fills in after registering the script; missing attributes become
 * empty strings.
 */
using Obdenix.Common;

using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
	[DebuggerDisplay("{Name}")]
	public class AzureIoTHubListElementDirectMethod
	{
		public String Name { get; set; }

		public String Script { get; set; }

		public String ScriptFuncName { get; set; }

		public static AzureIoTHubListElementDirectMethod FromXml(XElement element)
		{
			element.ThrowIfNameAndTypeIsNotValid("DirectMethod");

			var directMethod = new AzureIoTHubListElementDirectMethod
			{
				Name = element.AttributeValueOrDefault("Name", string.Empty),
				Script = element.AttributeValueOrDefault("Script", string.Empty)
			};

			return directMethod;
		}
	}
}
