using System.Diagnostics;

namespace Obdenix.Common.Types
{
	/// <summary>
	///     Represents a Network interface, that can be configured to manage ip information and properties.
	/// </summary>
	[DebuggerDisplay("{Id} - {Description}")]
	public class IPv4Connection
	{
		/// <summary>
		///     Gets or sets the update status.
		/// </summary>
		/// <value>The update status.</value>
		/// <remarks>Additional information can be passed in this field to show update status.</remarks>
		public string UpdateStatus { get; set; }

		/// <summary>
		///     Gets or sets the unique Id of the network interface.
		/// </summary>
		/// <value>The connection unique Id.</value>
		public string Id { get; set; }

		/// <summary>
		///     Gets or sets the network interface name.
		/// </summary>
		/// <value>The name of the network interface.</value>
		public string Name { get; set; }

		/// <summary>
		///     Gets or sets the network interface description.
		/// </summary>
		/// <value>The Network interface description.</value>
		public string Description { get; set; }

		/// <summary>
		///     Gets or sets the network interface type.
		/// </summary>
		/// <value>The Network interface type.</value>
		public string Type { get; set; }

		/// <summary>
		///     Gets or sets the physical address of the network interface card. Also known as the MAC address.
		/// </summary>
		/// <value>The Network interface physical address.</value>
		public string PhysicalAddress { get; set; }

		/// <summary>
		///     Gets or sets the IP address of the network interface.
		/// </summary>
		/// <value>The Network interface IP address.</value>
		public string IpAddress { get; set; }

		/// <summary>
		///     Gets or sets the subnet mask of the network interface.
		/// </summary>
		/// <value>The Network interface subnet mask.</value>
		public string SubnetMask { get; set; }

		/// <summary>
		///     Gets or sets the gateway address of the network interface.
		/// </summary>
		/// <value>The Network interface gateway address.</value>
		public string GatewayAddress { get; set; }

		/// <summary>
		///     Gets or sets the preferred DNS address of the network interface.
		/// </summary>
		/// <value>The Network interface preferred DNS address.</value>
		public string PreferredDnsAddress { get; set; }

		/// <summary>
		///     Gets or sets the alternate DNS address of the network interface.
		/// </summary>
		/// <value>The Network interface alternate DNS address.</value>
		public string AlternateDnsAddress { get; set; }

		/// <summary>
		///     Gets a value indicating whether the network interface has DHCP enabled.
		/// </summary>
		/// <value><c>true</c> if DHCP is enabled; otherwise, <c>false</c>.</value>
		public bool IsDhcpEnabled { get; set; }

		/// <summary>
		///     Gets a value indicating whether DNS is static.
		/// </summary>
		/// <value><c>true</c> if this instance has DNS static; otherwise, <c>false</c>.</value>
		public bool IsDnsStatic { get; set; }

		/// <summary>
		///     Creates a new IPv4Connection that is a copy of the current instance.
		/// </summary>
		/// <returns>
		///     A new IPv4Connection that is a copy of the current instance.
		/// </returns>
		public IPv4Connection MemberwiseClone()
		{
			// The base call is needed; calling MemberwiseClone here would recurse into this
			// method. This public method hides the protected object method of the same name. The
			// copy is shallow, but every member is a string or bool. So setting a property on the
			// clone never changes the original, and the clone can be edited as a draft and
			// discarded or applied.
			return (IPv4Connection)base.MemberwiseClone();
		}
	}
}
