using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

namespace ERPConnect.XtractQL
{
    public static class RFCTableExtensions
    {
        /// <summary>
        /// Only these column types are kept when converting to a DataTable.
        /// </summary>
        private static readonly RFCTYPE[] _validTypesForDataTableConversion = new[]
        {
            RFCTYPE.RFCTYPE_CHAR,
            RFCTYPE.RFCTYPE_STRING,
            RFCTYPE.RFCTYPE_NUM,
            RFCTYPE.RFCTYPE_INT,
            RFCTYPE.RFCTYPE_INT1,
            RFCTYPE.RFCTYPE_INT2,
            RFCTYPE.RFCTYPE_FLOAT,
            RFCTYPE.RFCTYPE_DATE,
            RFCTYPE.RFCTYPE_BCD,
            RFCTYPE.RFCTYPE_XSTRING,
            RFCTYPE.RFCTYPE_BYTE
        };

        /// <summary>
        /// When ignoreColumnsWithSpecialType is true, removes the columns of other types from the passed
        /// RFCTable itself before converting, so the caller's table loses those columns.
        /// </summary>
        public static DataTable ToADOTable(this RFCTable value, bool ignoreColumnsWithSpecialType)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Remove "special" columns - When converting we cannot guarantee that special types will be correct
            // columns whose type is not listed in _validTypesForDataTableConversion are removed
            List<RFCTableColumn> columnsToRemove = new List<RFCTableColumn>();
            foreach (RFCTableColumn column in value.Columns)
                if (ignoreColumnsWithSpecialType && !_validTypesForDataTableConversion.Contains(column.Type))
                    columnsToRemove.Add(column);


            // Removal runs in a second loop because the column collection cannot be changed while
            // it is being enumerated.
            foreach (RFCTableColumn columnToRemove in columnsToRemove)
                value.Columns.Remove(columnToRemove);

            return value.ToADOTable();
        }
    }
}
