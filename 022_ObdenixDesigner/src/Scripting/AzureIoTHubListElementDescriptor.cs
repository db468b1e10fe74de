/*
 * Describes a named script member of Azure IoT Hub list type, pairing AzureIoTHubListElementInfo
 * with its user-data wrapper; the one-argument constructor passes isReadOnly as false.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting;

internal class AzureIoTHubListElementDescriptor : ListElementBaseDescriptor<AzureIoTHubListElementInfo, AzureIoTHubListElementUserData>
{
	public AzureIoTHubListElementDescriptor(string name) : this(name, false)
	{
	}

	public AzureIoTHubListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
	{
	}
}
