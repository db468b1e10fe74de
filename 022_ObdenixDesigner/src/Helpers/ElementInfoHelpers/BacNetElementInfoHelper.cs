/*
 * Builds a one-table preview from a BACnet device using a temporary UDP client. In single-device
 * mode it reads the element's device and turns each usable row into an object reference, which it
 * keeps in SelectedObjects. In multiple-devices mode it reads those stored references instead, so
 * SelectedObjects must already be filled, for example by an earlier single-device run. The
 * resulting table has its column types adjusted against the previous preview, is published as
 * LastPreviewData and is pushed to listeners. The client is disposed on the early return, on
 * success and on failure.
 */
using System.Collections.Generic;
using System.Data;
using System.IO.BACnet;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
	internal class BacNetElementInfoHelper : ElementInfoHelper<BacNetListElementInfo>
	{
		/// <summary>
		/// Chooses which of the two read branches runs; any other value skips both and publishes an
		/// empty table.
		/// </summary>
		public BacNetSubscriptionType BacNetSubscriptionType { get; set; }
		
		/// <summary>
		/// Filled by a single-device read and consumed by a multiple-devices read; null or empty
		/// makes the latter return without touching the preview.
		/// </summary>
		public List<BacNetObjectReference>? SelectedObjects { get; set; }
		
		public BacNetElementInfoHelper(BacNetListElementInfo elementInfo) : base(elementInfo) { }

		public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
		{
			var data = new ElementInfoPreviewData();
			
			// The transport is bound to the element's port with 1472 passed as the maximum
			// payload; the client below uses a 1000 ms timeout and 3 retries.
			var transport = new BacnetIpUdpProtocolTransport(ElementInfo.Port, false, false, 1472, "");
			var client = new BacnetClient(transport, 1000, 3); 
			client.Start();

			var dataClient = new Core.DataClients.BacNet.BacNetDataClient(client);
			try
			{

			var dataTable = new DataTable();

			if (BacNetSubscriptionType == BacNetSubscriptionType.SingleDevice)
			{
				dataTable = await BacNetDataHelper
					.GetBacNetSingleSubscriptionDataAsync(dataClient, ElementInfo, CancellationToken.None)
					.ConfigureAwait(false);

				// Rows without a Type, or whose ObjectInstance does not parse as uint, are
				// dropped, so the uint.Parse below cannot fail. A Type of exactly "Device" yields
				// a device node and any other Type an object node, and every reference takes the
				// element's DeviceId.
				SelectedObjects = dataTable.AsEnumerable()
					.Where(row => !string.IsNullOrWhiteSpace(row["Type"]?.ToString())
					              && uint.TryParse(row["ObjectInstance"]?.ToString(), out _))
					.Select(row =>
					{
						var objectType = row["Type"]?.ToString();
						var objectInstance = row["ObjectInstance"]?.ToString();
						var ipAddress = row["IpAddress"]?.ToString();
						var NodeType = BacNetNodeType.Object;
						if (objectType == "Device")
						{
							NodeType = BacNetNodeType.Device;
						}

						return new BacNetObjectReference(
							ipAddress!,
							ElementInfo!.DeviceId,
							NodeType,
							uint.Parse(objectInstance!),
							objectType!,
							"");
					})
					.ToList();
			}
			else if (BacNetSubscriptionType == BacNetSubscriptionType.MultipleDevices)
			{
				// Nothing is selected yet, so the client is released and the previous preview
				// stays as it was.
				if (SelectedObjects == null || SelectedObjects.Count == 0)
				{
					client.Dispose();
					dataClient.Dispose();
					return;
				}
				
				dataTable = await BacNetDataHelper
					.GetBacNetMultiSubscriptionDataAsync(
						SelectedObjects, 
						dataClient, 
						ElementInfo, SelectedObjects,
						CancellationToken.None)
					.ConfigureAwait(false);
			}
			
			// Runs before the new table is published so it can still compare against the previous
			// one, which is null on the first preview.
			await ChangeColumnTypes(LastPreviewData?.DataTable, dataTable)
				.ConfigureAwait(false);
			
			data.DataTable = dataTable;
			
			LastPreviewData = data;
			UpdatePreviewData(true);
			
			client.Dispose();
			dataClient.Dispose();
			}
			catch
			{
				client.Dispose();
				dataClient.Dispose();
				throw;
			}
		}
	}
}
