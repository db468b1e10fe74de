/*
 * Stores the direct methods of an IoT Hub list element and builds them from a DirectMethods
 * element, reading only its DirectMethod children. Insert and set silently drop null items and
 * items with a blank Name, so a method without a name never gets a handler. The string indexer
 * looks methods up by Name.
 */
using Obdenix.Common;

using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
	public class AzureIoTHubListElementDirectMethodCollection : DataCollection<AzureIoTHubListElementDirectMethod>
	{
		public AzureIoTHubListElementDirectMethod this[String name] => base.GetByStringSelector(name, m => m.Name);

		protected override void InsertItem(Int32 index, AzureIoTHubListElementDirectMethod item)
		{
			if (item != null && !item.Name.IsNullOrWhiteSpace())
			{
				base.InsertItem(index, item);
			}
		}

		protected override void SetItem(Int32 index, AzureIoTHubListElementDirectMethod item)
		{
			if (item != null && !item.Name.IsNullOrWhiteSpace())
			{
				base.SetItem(index, item);
			}
		}

		public static AzureIoTHubListElementDirectMethodCollection FromXml(XElement element)
		{
			element.ThrowIfNameAndTypeIsNotValid("DirectMethods");

			var directMethods = new AzureIoTHubListElementDirectMethodCollection();

			foreach (var child in element.Elements())
			{
				if (child.Name.LocalName.Equals("DirectMethod", StringComparison.Ordinal))
				{
					directMethods.Add(AzureIoTHubListElementDirectMethod.FromXml(child));
				}
			}

			return directMethods;
		}
	}
}
