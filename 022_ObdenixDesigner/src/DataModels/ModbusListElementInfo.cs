/*
 * Holds the settings of a Modbus read as a reloadable list element: the function code, start
 * address and number of data points, plus how the raw values are read (format, sign and byte
 * order). The constructor fills in defaults. Validate checks the data point count against the
 * range allowed for the chosen function code. CloneProperties copies all six settings, and
 * WriteXmlElements writes them after the inherited elements. Every setter goes through
 * SetProperty, and Connection narrows the inherited connection to a Modbus one.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_modbus")]
    internal class ModbusListElementInfo : ReloadableListElementInfo
    {
        #region   Properties

        private byte _functionCode;
        public byte FunctionCode
        {
            get { return _functionCode; }
            set { SetProperty(value, ref _functionCode); }
        }

        
        private ushort _startMemoryAddress;
        public ushort StartMemoryAddress
        {
            get { return _startMemoryAddress; }
            set { SetProperty(value, ref _startMemoryAddress); }
        }

        
        private ushort _numberOfDatapoints;
        public ushort NumberOfDatapoints
        {
            get { return _numberOfDatapoints; }
            set { SetProperty(value, ref _numberOfDatapoints); }
        }

        
        private DataFormat _dataFormat;
        public DataFormat DataFormat
        {
            get { return _dataFormat; }
            set { SetProperty(value, ref _dataFormat); }
        }

        
        private bool _dataSigned;
        public bool DataSigned
        {
            get { return _dataSigned; }
            set { SetProperty(value, ref _dataSigned); }
        }

        
        private ByteOrder _dataByteOrder;
        public ByteOrder DataByteOrder
        {
            get { return _dataByteOrder; }
            set { SetProperty(value, ref _dataByteOrder); }
        }

        
        /// <summary>
        /// Hides the inherited Connection with a typed view. The getter yields null when the stored
        /// connection is not a ModbusConnectionInfo, and JsonIgnore keeps this alias out of JSON
        /// output.
        /// </summary>
        [JsonIgnore]
        public new ModbusConnectionInfo Connection
        {
            get { return base.Connection as ModbusConnectionInfo; }
            set { base.Connection = value; }
        }

        #endregion

        #region Constructors

        public ModbusListElementInfo() : this(null) { }

        /// <summary>
        /// The defaults are function code 1, start address 0, one data point, decimal format,
        /// unsigned values and little-endian byte order.
        /// </summary>
        public ModbusListElementInfo(string name) : base(name)
        {
            Licenses = new[] { License.Enterprise, License.Community };
            FunctionCode = 0x01;
            StartMemoryAddress = 0;
            NumberOfDatapoints = 1;
            DataFormat = DataFormat.Decimal;
            DataSigned = false;
            DataByteOrder = ByteOrder.LittleEndian;
        }

        #endregion

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (StartMemoryAddress < 0 || StartMemoryAddress > 65535)
            {
                messages.AddError(ResourcesHelper.GetValue("ModbusListElementInfo_TheStartAddressMustBeBetween0And65535_"));
            }

            // Function codes 1 and 2 allow 1 to 2000 points, and codes 3 and 4 allow 1 to 125. Any
            // other code skips the count check. For example, code 3 with 200 points adds the
            // register error, while code 1 with 200 points passes.
            byte functionCode = FunctionCode;
            if (functionCode == 1 || functionCode == 2)
            {
                if (NumberOfDatapoints < 1 || NumberOfDatapoints > 2000)
                {
                    messages.AddError(ResourcesHelper.GetValue("ModbusListElementInfo_TheNumberOfDataPointsReadMustBeBetween1And2000ForDiscreteVal"));
                }
            }
            else if (functionCode == 3 || functionCode == 4)
            {
                if (NumberOfDatapoints < 1 || NumberOfDatapoints > 125)
                {
                    messages.AddError(ResourcesHelper.GetValue("ModbusListElementInfo_TheNumberOfDataPointsReadMustBeBetween1And125ForRegisters_"));
                }
            }

            // This check applies to every function code: FloatingPoint needs an even count, so 3
            // points fails and 4 passes.
            if (DataFormat == DataFormat.FloatingPoint && NumberOfDatapoints % 2 != 0)
            {
                messages.AddError(ResourcesHelper.GetValue("_General_TheNumberOfDataPointsReadMustBeEvenToBeInterpretedAsAFloatin"));
            }
        }

        protected override object CloneOverride()
        {
            return new ModbusListElementInfo();
        }

        /// <summary>
        /// The delegate copies the six Modbus settings onto the clone, and the result is then
        /// handed to the base so it can copy the inherited settings.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As(delegate(ModbusListElementInfo c)
            {
                c.FunctionCode = FunctionCode;
                c.StartMemoryAddress = StartMemoryAddress;
                c.NumberOfDatapoints = NumberOfDatapoints;
                c.DataFormat = DataFormat;
                c.DataSigned = DataSigned;
                c.DataByteOrder = DataByteOrder;
            }));
        }

        /// <summary>
        /// The Modbus elements follow the inherited ones. Both enums are written as their integer
        /// values, and DataSigned is written as "True" or "False".
        /// </summary>
        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
            writer.WriteElementString("FunctionCode", FunctionCode.ToString());
            writer.WriteElementString("StartMemoryAddress", StartMemoryAddress.ToString());
            writer.WriteElementString("NumberOfDatapoints", NumberOfDatapoints.ToString());
            writer.WriteElementString("DataFormat", ((int)DataFormat).ToString());
            writer.WriteElementString("DataSigned", DataSigned.ToString());
            writer.WriteElementString("DataByteOrder", ((int)DataByteOrder).ToString());
        }
    }
}
