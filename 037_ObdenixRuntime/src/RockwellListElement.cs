/*
 * Uses the EthernetIp list loading unchanged but exposes its connection as a RockwellConnection
 * and parses from a "RockwellList" element.
 */
using System.Xml.Linq;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime;

public class RockwellListElement : EthernetIpListElement
{
	public new RockwellConnection Connection => base.Connection as RockwellConnection;

	public override void LoadDataFromXml(XElement element)
	{
		base.LoadDataFromXml(element);
	}

	public new static EthernetIpListElement FromXml(XElement element)
	{
		return FromXml<RockwellListElement>(new RockwellListElement(), element, "RockwellList");
	}
}
