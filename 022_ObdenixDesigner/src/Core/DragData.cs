/*
 * Turns a drag-and-drop payload into a typed value. Text is split on '|', the first segment must
 * name a DragDataTypes member, and up to three further segments fill Value1 to Value3. A second
 * constructor wraps a set of file paths instead.
 */
namespace Obdenix.Designer.Core
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    [DebuggerDisplay("{Type} Value1={" + nameof(Value1) + "}, Value2={" + nameof(Value2) + "}, Value3={" + nameof(Value3) + "}")]
    internal class DragData
    {
        #region Public Methods and Operators

        #region Properties

        public DragDataTypes Type { get; }

        public string Value1 { get; private set; } = string.Empty;

        public string Value2 { get; private set; } = string.Empty;

        public string Value3 { get; private set; } = string.Empty;

        #endregion

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// For "Files|a|b|c|d" this gives Type Files, Value1 "a", Value2 "b" and Value3 "c", and
        /// "d" is ignored. A null string gives Unknown with every value empty. Enum.TryParse is
        /// case-sensitive here and also accepts numeric text.
        /// </summary>
        public DragData(string data)
        {
            string[] values = data?.Split('|') ?? Array.Empty<string>();
            Type = DragDataTypes.Unknown;

            if (values.Length > 0 && Enum.TryParse(values[0], out DragDataTypes dragDataType))
            {
                Type = dragDataType;
            }

            // An unrecognised type keeps all three values empty, even when more segments are
            // present.
            if (Type == DragDataTypes.Unknown)
            {
                return;
            }

            if (values.Length > 1)
            {
                Value1 = values[1] ?? string.Empty;
            }

            if (values.Length > 2)
            {
                Value2 = values[2] ?? string.Empty;
            }

            if (values.Length > 3)
            {
                Value3 = values[3] ?? string.Empty;
            }
        }

        /// <summary>
        /// All paths are joined with '|' into Value1. string.Join throws ArgumentNullException for
        /// a null array.
        /// </summary>
        public DragData(string[] data)
        {
            Type = DragDataTypes.Files;
            Value1 = string.Join("|", data);
        }

        #endregion
    }
}
