using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using System;
namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods to the <see cref="CustomListColumn"/> class.
    /// </summary>
    internal static class CustomListColumnExtensions
    {
        /// <summary>
        /// Converts the <see cref="CustomListColumnTypes"/> to the corresponding instance of the <see cref="DataElementInfoTypes"/>.
        /// </summary>
        /// <param name="value">The column to convert.</param>
        /// <returns>The converted data element info type.</returns>
        public static DataElementInfoTypes ToDataElementInfoTypes(this CustomListColumn value)
        {
            if (value != null)
            {
                // Only Number and Boolean map to specific types. Every other column type, and a
                // null column, falls through to String.
                if (value.Type == CustomListColumnTypes.Number) return DataElementInfoTypes.Number;
                if (value.Type == CustomListColumnTypes.Boolean) return DataElementInfoTypes.Boolean;
            }
            return DataElementInfoTypes.String;
        }

        /// <summary>
        /// Converts the <see cref="CustomListColumnTypes"/> to .NET type.
        /// </summary>
        /// <param name="value">The column to converted.</param>
        /// <returns>The converted type.</returns>
        public static Type ToDotNetType(this CustomListColumn value)
        {
            if (value != null)
            {
                // This mirrors ToDataElementInfoTypes, so Number maps to double and Boolean to
                // bool. Keep the two methods in step when adding column types.
                if (value.Type == CustomListColumnTypes.Number) return typeof(double);
                if (value.Type == CustomListColumnTypes.Boolean) return typeof(bool);
            }
            // String is the fallback for a null column and for any column type not listed above.
            return typeof(string);
        }
    }
}
