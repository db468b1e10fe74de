/*
 * Exposes a Modbus read as a reloadable list whose rows are individual datapoints. LoadDataFromXml
 * fills the read settings from configuration, and Validate checks them against the function code.
 * SetupOverrideAsync opens the shared ModbusConnection's client before the base setup runs. Each
 * reload issues one ReadAsync with those settings and rebuilds Items from the returned values.
 * CleanupOverrideAsync disposes the connection.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime
{
	public class ModbusListElement : ReloadableListElement
	{
		private byte _functionCode;
		private ushort _startMemoryAddress;
		private ushort _numberOfDatapoints;
		private DataFormat _dataFormat;
		private bool _dataSigned;
		private ByteOrder _dataByteOrder;

		public byte FunctionCode
		{
			get => _functionCode;
			set => SetProperty(value, ref _functionCode);
		}

		public ushort StartMemoryAddress
		{
			get => _startMemoryAddress;
			set => SetProperty(value, ref _startMemoryAddress);
		}

		public ushort NumberOfDatapoints
		{
			get => _numberOfDatapoints;
			set => SetProperty(value, ref _numberOfDatapoints);
		}

		public DataFormat DataFormat
		{
			get => _dataFormat;
			set => SetProperty(value, ref _dataFormat);
		}

		public bool DataSigned
		{
			get => _dataSigned;
			set => SetProperty(value, ref _dataSigned);
		}

		public ByteOrder DataByteOrder
		{
			get => _dataByteOrder;
			set => SetProperty(value, ref _dataByteOrder);
		}

		/// <summary>
		/// Narrows the base connection by a direct cast, so a connection of another type throws
		/// InvalidCastException here rather than returning null.
		/// </summary>
		public new ModbusConnection Connection => (ModbusConnection)base.Connection;

		public ModbusListElement()
		{
		}

		/// <summary>
		/// The client is initialized before the base setup, and only when a connection is present
		/// and the element is enabled.
		/// </summary>
		protected override async System.Threading.Tasks.Task SetupOverrideAsync()
		{
			if (Connection != null && IsEnabled)
			{
				await Connection.InitializeClientAsync();
			}

			await base.SetupOverrideAsync().ConfigureAwait(false);
		}
		
		protected override async System.Threading.Tasks.Task CleanupOverrideAsync()
		{
			// The base cleanup runs first; the connection is disposed only after it completes.
			await base.CleanupOverrideAsync().ConfigureAwait(false);
			Connection?.Dispose();
		}

		/// <summary>
		/// Returns false, leaving Items untouched, when there is no connection, when the read
		/// throws or when no columns are defined.
		/// </summary>
		protected override async System.Threading.Tasks.Task<bool> ReloadOverrideAsync(Guid? flowId = null)
		{
			if (Connection == null)
			{
				Log.Error($"Shared connection not found '{Name}'.");
				return false;
			}

			var datapoints = Array.Empty<float>();
			try
			{
				 // All settings go into a single call, so the whole address range is fetched in
				 // one request.
				 datapoints = await Connection.ReadAsync(FunctionCode,
						StartMemoryAddress, 
						NumberOfDatapoints, 
						DataFormat,
						DataSigned,
						DataByteOrder)
					.ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Error(e);
				return false;
			}
			
			// build ObjectElementCollection from read data
			var newItems = new ObjectElementCollection();
			try
			{
				if (Columns == null || Columns.Count < 1)
				{
					Log.Error($"'{Name}' columns not found.");
					return false;
				}

				// pick first column
				var firstColumn = Columns.FirstOrDefault();
				// Each value becomes one row named by its address, counting up from the start
				// address. For example, a start of 100 and three values give rows "100", "101" and
				// "102".
				var currentMemoryAddress = StartMemoryAddress;
				foreach (var value in datapoints)
				{
					var oe = new ObjectElement { Name = currentMemoryAddress++.ToString() };
					// Only the first column is used, so every row carries exactly one property
					// holding the read value.
					oe.Add(firstColumn.CreateProperty(value));
					newItems.Add(oe);
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}

			// The collection is replaced as a whole rather than merged, so rows from the previous
			// reload disappear.
			Items = newItems;
			return true;
		}

		protected override void Validate()
		{
			var _ = FunctionCode; // cannot be null (byte)
			// Function codes 1 to 4 are the Modbus read functions. Codes 1 and 2 read single bits,
			// and codes 3 and 4 read 16-bit registers.
			if (FunctionCode < 1 || FunctionCode > 4)
			{
				throw new InvalidOperationException($"Function code '{FunctionCode}' invalid. Datasource: '{Name}'.");
			}

			if (StartMemoryAddress < 0 || StartMemoryAddress > ushort.MaxValue)
			{
				throw new InvalidOperationException($"Start address must be between 0 and {ushort.MaxValue}. Datasource: '{Name}'.");
			}

			switch (FunctionCode)
			{
				case 1:
				case 2:
					// The bit reads allow up to 2000 points per request.
					if (NumberOfDatapoints is < 1 or > 2000)
					{
						throw new InvalidOperationException($"Number of datapoints must be between 1 and 2000. Datasource: '{Name}'.");
					}
					break;
				case 3:
				case 4:
					// The register reads allow up to 125 points per request.
					if (NumberOfDatapoints is < 1 or > 125)
					{
						throw new InvalidOperationException($"Number of datapoints must be between 1 and 125. Datasource: '{Name}'.");
					}
					break;
			}

			if (DataFormat == DataFormat.FloatingPoint)
			{
				// Floating-point interpretation rejects odd counts, so the registers can be taken
				// in pairs.
				if (NumberOfDatapoints % 2 != 0)
				{
					throw new InvalidOperationException($"Number of datapoints must be even for floating point interpretation. Datasource: '{Name}'.");
				}
			}
		}

		public override void LoadDataFromXml(XElement element)
		{
			// run base loader
			base.LoadDataFromXml(element);

			// parse config
			foreach (var elem in element.Elements())
			{
				if (elem.Name.LocalName.Equals(nameof(FunctionCode), StringComparison.InvariantCulture))
				{
					// 0xFF is the value used when the text cannot be read. It is logged here, and
					// Validate later rejects it because it lies outside 1 to 4.
					FunctionCode = (elem?.Value ?? string.Empty).AsByte((byte)0xFF);
					if (FunctionCode == 0xFF)
					{
						Log.Error($"Could not parse function code for '{Name}'.");
					}
				}
				else if (elem.Name.LocalName.Equals(nameof(StartMemoryAddress), StringComparison.InvariantCulture))
				{
					// Falls back to address 1 when the text cannot be read.
					StartMemoryAddress = (elem?.Value ?? string.Empty).AsUnsignedShortInteger(0x0001);
				}
				else if (elem.Name.LocalName.Equals(nameof(NumberOfDatapoints), StringComparison.InvariantCulture))
				{
					NumberOfDatapoints = (elem?.Value ?? string.Empty).AsUnsignedShortInteger(1);
				}
				else if (elem.Name.LocalName.Equals(nameof(DataFormat), StringComparison.InvariantCulture))
				{
					// Enum.Parse throws on a name that is not a DataFormat member, so a bad value
					// aborts loading.
					DataFormat = (DataFormat)Enum.Parse(typeof(DataFormat), elem?.Value ?? nameof(DataFormat.Decimal));
				}
				else if (elem.Name.LocalName.Equals(nameof(DataSigned), StringComparison.InvariantCulture))
				{
					if (bool.TryParse(elem.Value, out var res))
					{
						DataSigned = res;
					}
					else
					{
						Log.Error($"Could not load data signed property for '{Name}'.");
						// Unreadable text is logged and treated as unsigned.
						DataSigned = false;
					}
				}
				else if (elem.Name.LocalName.Equals(nameof(DataByteOrder), StringComparison.InvariantCulture))
				{
					DataByteOrder = (ByteOrder)Enum.Parse(typeof(ByteOrder), elem?.Value ?? nameof(ByteOrder.LittleEndian));
				}
			}
		}

		public new static ModbusListElement FromXml(XElement element) => FromXml<ModbusListElement>(new ModbusListElement(), element, "ModbusList");
	}
}
