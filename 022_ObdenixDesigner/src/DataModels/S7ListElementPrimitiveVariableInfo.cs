/*
 * Describes one S7 variable to read: its name, data area, offset text, variable type and data
 * block number. New instances target a data block and default to an Int at offset "0" in block 0.
 * Validate checks that a name and an offset are present, and ToXml writes the variable as a single
 * Primitive element.
 */
using Obdenix.Designer.Core;
using Obdenix.S7;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
	class S7ListElementPrimitiveVariableInfo : InfoObject
    {
        private string? _name;
        private DataType _datatype;
        private string? _offset;
        private VarType _vartype;
        private int _dbnum;
        public string? Name { get => _name; set => SetProperty(value, ref _name); }
        public DataType Datatype { get => _datatype; set => SetProperty(value, ref _datatype); }
        public string? Offset { get => _offset; set => SetProperty(value, ref _offset); }
        public VarType Vartype { get => _vartype; set => SetProperty(value, ref _vartype); }
        public int DbNum { get => _dbnum; set => SetProperty(value, ref _dbnum); }

        internal S7ListElementPrimitiveVariableInfo()
            : this(string.Empty, "0", VarType.Int, 0)
        {
        }

        /// <summary>
        /// Datatype is always set to DataBlock here; only name, offset, variable type and block
        /// number come from the caller.
        /// </summary>
        internal S7ListElementPrimitiveVariableInfo(string name = "", string offset = "0", VarType varType = VarType.Int, int datablockNum = 0)
        {
            Name = name;

        	Datatype = DataType.DataBlock;
            Offset = offset;
            Vartype = varType;
            DbNum = datablockNum;
        }

        protected override object CloneOverride()
        {
            return new S7ListElementPrimitiveVariableInfo();
        }


        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<S7ListElementPrimitiveVariableInfo>(c =>
            {
                c.Name = Name;
                c.Datatype = Datatype;
                c.DbNum = DbNum;
                c.Offset = Offset;
                c.Vartype = Vartype;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // Any exception from the checks is turned into an error message carrying its stack
            // trace instead of propagating.
            try
            {
                base.Validate(messages);
                // Whitespace-only names or offsets count as missing; the offset's format is not
                // checked.
                if (Name.IsNullOrWhiteSpace())
                    messages.AddError(ResourcesHelper.GetValue("S7ListElementPrimitiveVariableInfo_YouHaveToSpecifyANameForTheVariable_"));

                if (Offset.IsNullOrWhiteSpace())
                    messages.AddError(ResourcesHelper.GetValue("S7ListElementPrimitiveVariableInfo_PleaseSpecifyAnOffset_"));

            }
            catch (Exception ex)
            {
                messages.AddError(ResourcesHelper.GetValue("S7ListElementPrimitiveVariableInfo_AnUnexpectedErrorOccured_0_", ex.StackTrace));
            }
        }

        public void ToXml(XmlTextWriter writer)
        {
            // Writes one Primitive element with five attributes; enums are written by name and
            // DbNum via ToString, e.g. block 3 gives DBNum="3".
            writer.WriteStartElement("Primitive");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Datatype", Datatype.ToString());
            writer.WriteAttributeString("DBNum", DbNum.ToString());
            writer.WriteAttributeString("Offset", Offset);
            writer.WriteAttributeString("Vartype", Vartype.ToString());
            writer.WriteEndElement();
        }
    }
}
