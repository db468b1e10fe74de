using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels.Data
{
    /// <summary>
    /// Primitive S7 variables of a list element, with checks for overlapping memory.
    /// </summary>
    class S7ListElementPrimitiveVariableInfoCollection : InfoObjectCollection<S7ListElementPrimitiveVariableInfo>
    {
        /// <summary>
        /// Checks if the defined variable accesses the memory which is overlapping with another primitive.
        /// If there is a variable which overlaps, this variable is returned as out parameter <paramref name="duplicates"/>.
        /// </summary>
        /// <param name="variable">The new variable which to check if the variable memory address is overlapping with another variable.</param>
        /// <param name="duplicates">Output param which returns all duplicated variables which are overlapping the memory of the <paramref name="variable"/>.</param>
        /// <returns>True - If we found some duplicated variables, otherwise false.</returns>
        public bool IsDuplicatedMemoryAccess(S7ListElementPrimitiveVariableInfo variable, out List<S7ListElementPrimitiveVariableInfo> duplicates)
        {
            // A null variable reports a duplicate with a null list, so callers must check the list
            // before using it.
            if (variable == null)
            {
                duplicates = null;
                return true;
            }

            // A variable overlaps when another in the same DB starts at or before it and ends past
            // its start, e.g. a 4-byte variable at offset 2 covers 2 to 6 and overlaps one at 4.
            // Rounding to one decimal keeps bit offsets such as 0.1 comparable.
            duplicates = this
                .Where(v => !v.Equals(variable)
                            && v.DbNum == variable.DbNum
                            && S7Helper.ParseOffset(v.Offset) <= S7Helper.ParseOffset(variable.Offset)
                            && Math.Round(S7Helper.ParseOffset(v.Offset) + S7Helper.GetVartypeOffsetSize(v.Vartype), 1) > S7Helper.ParseOffset(variable.Offset)).ToList();

            return duplicates.Any();
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            List<S7ListElementPrimitiveVariableInfo> handledVariables = new List<S7ListElementPrimitiveVariableInfo>();

            foreach (S7ListElementPrimitiveVariableInfo variable in this)
            {
                variable.Validate(messages);

                // Variables already listed in an earlier warning are skipped, so each overlap
                // group is reported once.
                if (!handledVariables.Contains(variable) && IsDuplicatedMemoryAccess(variable, out List<S7ListElementPrimitiveVariableInfo> duplicates))
                {
                    // Do not display this variable twice.
                    handledVariables.Add(variable);
                    handledVariables.AddRange(duplicates);

                    // Initialize message.
                    string message = "Multiple variables address the same memory section:\r\n" +
                                     $"{variable.Name} ({variable.Offset} - {S7Helper.CalculateNextOffset(variable.Offset, variable.Vartype)})";

                    // Add all duplicates to message.
                    foreach (S7ListElementPrimitiveVariableInfo duplicate in duplicates)
                    {
                        message += "\r\n" + $"{duplicate.Name} ({duplicate.Offset} - {S7Helper.CalculateNextOffset(duplicate.Offset, duplicate.Vartype)})";
                    }

                    // Seperate this message from previous messages.
                    if (messages.Count > 0)
                    {
                        message = "\r\n" + message;
                    }

                    messages.AddWarning(message);
                }
            }
        }

        protected override object CloneOverride()
        {
            S7ListElementPrimitiveVariableInfoCollection clone = new S7ListElementPrimitiveVariableInfoCollection();

            foreach (S7ListElementPrimitiveVariableInfo primitiveVariableInfo in this)
            {
                clone.Add(primitiveVariableInfo.Clone() as S7ListElementPrimitiveVariableInfo);
            }

            return clone;
        }

        /// <summary>
        /// Writes an empty Primitives element when the collection holds no variables.
        /// </summary>
        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("Primitives");

            if (Count > 0)
            {
                foreach (S7ListElementPrimitiveVariableInfo p in this)
                {
                    p.ToXml(writer);
                }
            }

            writer.WriteEndElement();
        }
    }
}
