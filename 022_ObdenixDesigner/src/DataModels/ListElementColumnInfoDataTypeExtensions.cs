using System;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Converts the column types a query step names to the data element types columns store.
    /// </summary>
    internal static class ListElementColumnInfoDataTypeExtensions
    {
        public static DataElementInfoTypes ToDataElementInfoType(this ListElementColumnInfoDataType value)
        {
            switch (value)
            {
                case ListElementColumnInfoDataType.String:
                    return DataElementInfoTypes.String;
                case ListElementColumnInfoDataType.Number:
                    return DataElementInfoTypes.Number;
                case ListElementColumnInfoDataType.Boolean:
                    return DataElementInfoTypes.Boolean;
                case ListElementColumnInfoDataType.Text:
                    return DataElementInfoTypes.Text;
                default:
                    throw new NotSupportedException($"Column type '{value}' has no data element type.");
            }
        }
    }
}
