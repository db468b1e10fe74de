/*
 * Abstract base for the table-reading RFC function variants; it picks the first variant whose
 * signature fits an RFC function and gives that variant the function. One New overload builds the
 * function from a connection and a name and lets each candidate add its signature; the other takes
 * an existing function and lets each candidate check and fix it. Subclasses size their character
 * and data columns through LengthFactor. AppendDbOptions fills the options table with the WHERE
 * clause broken into lines by WhereToken.
 */
using System;
using System.Collections.Generic;
using ERPConnect;
using Wellano.Extractors.Common;

namespace Wellano.Extractors.Table
{
    internal abstract class TableFunction
    {
        protected TableFunction(bool isUnicode)
        {
            // On unicode systems, each character takes two bytes, so every width below doubles;
            // for example, the 72-character TEXT column becomes 144.
            this.LengthFactor = isUnicode ? 2 : 1;
        }

        protected abstract bool TryAddSignature(RFCFunction rfcFunction);

        protected abstract bool CheckAndFixSignature(RFCFunction rfcFunction);

        internal abstract ExtractorBase<TableExtractionDefinition> NewExtractor(IR3Connection connection,
            TableExtractionDefinition definition);

        internal abstract void SelectFields(IEnumerable<TableField> selection);

        internal abstract void SetWhereClause(string where);

        protected int LengthFactor { get; }

        internal RFCFunction RfcFunction { get; private set; }

        protected RFCTableColumnCollection CreateRfcDbOpts() => new RFCTableColumnCollection
        {
            // beware of a false character length !
            { "TEXT", 72 * this.LengthFactor, RFCTYPE.CHAR },
        };

        protected RFCTableColumnCollection CreateDataColumns(int width) => new RFCTableColumnCollection
        {
            { "WA", width * this.LengthFactor, RFCTYPE.BYTE },
        };

        private static IEnumerable<TableFunction> GetAvailableFunctions(bool isUnicode, bool legacy)
        {
            // Candidates are tried in this order, so RfcReadTableFunction wins when both
            // signatures would fit.
            yield return new RfcReadTableFunction(isUnicode);
            yield return new RfcReadTable2Function(isUnicode);
        }

        internal static TableFunction New(IR3Connection connection, string name, bool legacy)
        {
            RFCFunction rfcFunction = new RFCFunction(connection, name);

            // Throws for a null or closed connection before any candidate is tried.
            bool isUnicode = IsUnicode(connection);
            if (!connection.IsOpen)
            {
                throw new ConnectionNotOpenException();
            }

            foreach (TableFunction candidate in GetAvailableFunctions(isUnicode, legacy))
            {
                if (candidate.TryAddSignature(rfcFunction))
                {
                    candidate.RfcFunction = rfcFunction;
                    return candidate;
                }
            }

            // Null when no candidate accepts the signature.
            return null;
        }

        internal static TableFunction New(RFCFunction rfcFunction, bool legacy)
        {
            foreach (TableFunction candidate in GetAvailableFunctions(IsUnicode(rfcFunction.Connection), legacy))
            {
                if (candidate.CheckAndFixSignature(rfcFunction))
                {
                    candidate.RfcFunction = rfcFunction;
                    return candidate;
                }
            }

            return null;
        }

        private static bool IsUnicode(IR3Connection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            else if (!connection.IsOpen)
            {
                throw new ConnectionNotOpenException();
            }

            return connection.IsUnicode;
        }

        internal static void AppendDbOptions(RFCStructureCollection optionRows, string where)
        {
            // Existing rows are cleared first, so the clause replaces earlier options; each line
            // goes into the row's first column.
            optionRows.Clear();
            foreach (string optionLine in WhereToken.WhereToOptions(where))
            {
                optionRows.Add()[0] = optionLine;
            }
        }
    }
}
