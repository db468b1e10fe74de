/*
 * Reads one sample per configured variable from a Mitsubishi PLC and publishes it as a single-row
 * preview table. The connection is opened first, and any failure there is reported as a message
 * naming the address and port. A column is then created for every variable, bool for bit-wise
 * locations and double for the rest. Only the first variables up to the preview limit are read,
 * one request each. The table is disposed if anything after connecting fails, and the PLC object
 * is disposed when the method ends.
 */
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.SlmpNet462;
using Obdenix.Slmp;

namespace Obdenix.Designer.Helpers.PreviewHelpers.Mitsubishi
{
	internal class MitsubishiElementInfoHelper : ElementInfoHelper<MitsubishiListElementInfo>
	{
		public MitsubishiElementInfoHelper(MitsubishiListElementInfo elementInfo) : base(elementInfo) { }

		public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
		{
			using var plc = new Plc();
			try
			{
				await plc.InitAsync(ElementInfo.IpAddress, (int)ElementInfo.Port).ConfigureAwait(false);
			}
			catch (System.Exception)
			{
				throw new MessageException(ResourcesHelper.GetValue("_General_ConnectionTo_0_HasFailed",
					$"{ElementInfo.IpAddress}:{ElementInfo.Port}"));
			}

			var data = new DataTable();
			try
			{
				foreach (MitsubishiVariableInfo variableInfo in ElementInfo.Variables)
				{
					data.Columns.Add(
						new DataColumn(variableInfo.Name,
							variableInfo.MemLocation.AsSubCommand() == SubCommand.BitWise
								? typeof(bool)
								: typeof(double)));
				}

				var row = data.NewRow();
				// Takes the smaller of the variable count and the preview setting: with 12
				// variables and a setting of 5, only the first 5 are read and the other 7 columns
				// stay DBNull in the row.
				var readCount = ElementInfo.Variables.Count >= SettingsHelper.ReadPreviewDataCount()
					? SettingsHelper.ReadPreviewDataCount()
					: ElementInfo.Variables.Count;
				foreach (MitsubishiVariableInfo variableInfo in ElementInfo.Variables.Take(readCount))
				{
					// Each request asks for one unit at the variable's address, so any reply that
					// is not exactly one value aborts the whole preview.
					Request req = Request.CreateReadRequest(variableInfo.MemLocation, variableInfo.Address, 1);
					System.Collections.Generic.List<ushort> readResult =
						await plc.SendRequestAsync(req, cancellationToken).ConfigureAwait(false);
					if (readResult.Count != 1)
					{
						throw new System.Exception();
					}

					// Bit-wise reads become true for any non-zero word; word reads are stored as
					// the raw unsigned value in the double column, so 65535 stays 65535.
					row[variableInfo.Name] = req.SubCommand == SubCommand.BitWise ? readResult[0] > 0 : readResult[0];
				}

				data.Rows.Add(row);

				LastPreviewData = new ElementInfoPreviewData { DataTable = data };
				UpdatePreviewData(true);
			}
			catch
			{
				data.Dispose();
				throw;
			}
		}
	}
}
