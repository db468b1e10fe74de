/*
 * Holds EthernetIp tags parsed from a "Tags" XML element and looks one up by Name or by
 * ObdenixColumnName.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class EthernetIpTagCollection : DataCollection<EthernetIpTag>
{
	public EthernetIpTag this[string value] => GetByStringSelector(value, (EthernetIpTag t) => t.Name);

	/// <summary>
	/// Matches case-insensitively with invariant culture and returns the first hit or null; for
	/// example "temp" finds a tag whose column is "TEMP".
	/// </summary>
	public EthernetIpTag GetByColumnName(string columnName)
	{
		return this.FirstOrDefault((EthernetIpTag t) => t.ObdenixColumnName.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));
	}

	public static EthernetIpTagCollection FromXml(XElement element)
	{
		element.ThrowIfNameAndTypeIsNotValid("Tags");
		EthernetIpTagCollection result = new EthernetIpTagCollection();
		foreach (XElement item in element.Elements())
		{
			if (item.Name.LocalName.Equals("Tag", StringComparison.Ordinal))
			{
				result.Add(EthernetIpTag.FromXml(item));
			}
		}
		return result;
	}
}
