/*
 * Models a table or view of an extraction definition, with a normalized name, a description, a
 * view flag and a named list of fields. Fields come from JSON, from the New factory, from
 * GetOrAddField, or from the SAP dictionary through an RFC call to DDIF_FIELDINFO_GET, which
 * replaces the whole list. Merge aligns this table's fields with another table's fields in name
 * and order, and merges fields present on both sides. The JSON reader and the deep copy bind each
 * field to this instance through its back reference.
 */
using ERPConnect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Wellano.Common;
using Wellano.Extractors.Common;
using Wellano.Json;

namespace Wellano.Extractors.Table
{
    internal class Table : JsonSerializableObject, IHasName, IDeepCopyable
    {
        #region Fields & Properties

        private string name;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // The value is normalized by ToUpperTrimNull, and a null result throws, so a Name
                // that has been set is never null.
                name = value.ToUpperTrimNull() ?? throw new ArgumentNullOrEmptyException(nameof(value));
            }
        }

        public string Description
        {
            get; set;
        }

        public NamedList<TableField> Fields
        {
            get; set;
        }

        /// <summary>
        /// Accepts only letters, digits and the characters *, /, _ and %; an empty string also
        /// matches.
        /// </summary>
        public static readonly Regex ValidSearchRegex = new Regex(@"^[a-zA-Z0-9\*/_%]*$");

        /// <summary>
        /// Indicates whether this table is a view. Views require a special treatment when retrieving fields from SAP.
        /// </summary>
        /// <value><c>true</c> if this instance is a view; otherwise, <c>false</c>.</value>
        public bool IsView
        {
            get;
            private set;
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Leaves Name and Fields null until they are set.
        /// </summary>
        public Table()
        {
        }

        public Table(string name)
        {
            Name = name;
            if (Name == null)
            {
                throw new ArgumentException(nameof(name));
            }
        }

        public Table(string name, bool isView)
        {
            // Rejects null or empty names up front; the Name setter still rejects values it
            // normalizes to null.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullOrEmptyException(nameof(name));
            }

            Name = name;
            IsView = isView;
        }

        /// <summary>
        /// Every created field starts selected and is bound to the new table; a null fieldNames
        /// array leaves Fields null.
        /// </summary>
        public static Table New(string name, params string[] fieldNames)
        {
            Table result = new Table { Name = name };
            if (fieldNames == null)
            {
                return result;
            }

            int fieldCount = fieldNames.Length;
            var fields = new NamedList<TableField>(fieldCount);
            for (int i = 0; i < fieldCount; ++i)
            {
                fields.Add(new TableField(result, fieldNames[i]) { IsSelected = true });
            }

            result.Fields = fields;
            return result;
        }

        /// <summary>
        /// Makes this table follow the other one in name, field set and field order, while fields
        /// present on both sides are merged into this table's instances. A null argument changes
        /// nothing.
        /// </summary>
        public void Merge(Table table)
        {
            if (table == null)
            {
                return;
            }

            // The other table's name is taken even when the field lists are kept.
            Name = table.Name;

            var otherFields = table.Fields;
            // When the other table has no fields, the current fields are kept unchanged.
            if (otherFields == null)
            {
                return;
            }

            var fields = Fields;
            if (fields == null)
            {
                // Takes over the other table's list instance, not a copy of it.
                Fields = otherFields;
                return;
            }

            // Fields missing from the other table are collected first and removed afterwards, so
            // no field is removed while the list is being indexed.
            List<TableField> toRemove = new List<TableField>();
            for (int i = 0; i < fields.Count; ++i)
            {
                var field = fields[i];
                if (!otherFields.TryGetIndex(field.Name, out _))
                {
                    toRemove.Add(field);
                }
            }

            foreach (var field in toRemove)
            {
                fields.Remove(field);
            }

            // From here, position i is made to hold the field named like otherFields[i]. Example:
            // own [A, B, C], other [C, A, D]. B is removed, leaving [A, C]. At i=0, C is found at
            // 1, merged and switched to [C, A]. At i=1, A is already in place. At i=2, D is
            // appended, giving [C, A, D].
            int count = otherFields.Count;
            for (int i = 0; i < count; ++i)
            {
                var field = otherFields[i];
                if (fields.TryGetIndex(field.Name, out int index))
                {
                    fields[index].Merge(field);
                    if (i != index)
                    {
                        fields.SwitchPlaces(i, index);
                    }
                }
                else
                {
                    if (fields.Count > i)
                    {
                        // A field missing here is inserted at i as the other table's instance, not
                        // a copy.
                        fields.Insert(i, field);
                    }
                    else
                    {
                        fields.Add(field);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the field list on first use, and a new field is bound to this table.
        /// </summary>
        public TableField GetOrAddField(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullOrEmptyException(nameof(name));
            }

            NamedList<TableField> fields;
            if (Fields == null)
            {
                fields = new NamedList<TableField>();
                Fields = fields;
            }
            else
            {
                fields = Fields;
                if (fields.TryGetValue(name, out TableField result))
                {
                    return result;
                }
            }

            var field = new TableField(this, name);
            fields.Add(field);
            return field;
        }
        #endregion

        #region Ddif functions

        private static RFCFunction NewDdifFieldInfoGet(IR3Connection connection, string tabName)
        {
            // Character columns take two bytes each on a Unicode system, so every length and
            // offset is scaled by this factor; FIELDNAME, for instance, spans 60 bytes there.
            int bytesPerChar = connection.IsUnicode ? 2 : 1;

            RFCFunction function = new RFCFunction(connection, "DDIF_FIELDINFO_GET");
            function.Exports.Add("TABNAME", RFCTYPE.CHAR, 30 * bytesPerChar, 0, tabName);
            // The connection language is passed as a one-character key.
            function.Exports.Add("LANGU", RFCTYPE.CHAR, bytesPerChar, 0, AbapLanguageKey.GetOneCharKey(connection.Language));

            // TABLE

            // http://www.sapdatasheet.org/abap/tabl/dfies_tab.html
            // http://erpgreat.com/abap/difference-between-dd03p-and-dfies-table-structure.htm
            RFCTableColumnCollection fields = new RFCTableColumnCollection();
            // Only these columns are declared, each at its offset within a row; the bytes between
            // them stay unmapped.
            fields.Add("FIELDNAME", 30 * bytesPerChar, 0, RFCTYPE.CHAR, 30 * bytesPerChar); // ABAP_FNAME
            fields.Add("ROLLNAME", 30 * bytesPerChar, 0, RFCTYPE.CHAR, 101 * bytesPerChar); // Data element name
            fields.Add("CHECKTABLE", 30 * bytesPerChar, 0, RFCTYPE.CHAR, 131 * bytesPerChar); // Check table
            fields.Add("LENG", 6 * bytesPerChar, 0, RFCTYPE.NUM, 161 * bytesPerChar); // string length (character constant has no length, but its value)
            fields.Add("INTLEN", 6 * bytesPerChar, 0, RFCTYPE.NUM, 167 * bytesPerChar); // internal lenght (0 is for D or T fields, 6 for C fields)
            fields.Add("OUTPUTLEN", 6 * bytesPerChar, 0, RFCTYPE.NUM, 173 * bytesPerChar); // Output length (10 for D fields, 6 for T fields some kind of null for numbers)
            fields.Add("DECIMALS", 6 * bytesPerChar, 0, RFCTYPE.CHAR, 179 * bytesPerChar); // Decimal Places
            fields.Add("DATATYPE", 4 * bytesPerChar, 0, RFCTYPE.CHAR, 185 * bytesPerChar); // Data type in ABAP/4 Dictionary
            fields.Add("INTTYPE", 1 * bytesPerChar, 0, RFCTYPE.CHAR, 189 * bytesPerChar); // Internal data type for screen field
            fields.Add("REFTABLE", 30 * bytesPerChar, 0, RFCTYPE.CHAR, 190 * bytesPerChar);
            fields.Add("REFFIELD", 30 * bytesPerChar, 0, RFCTYPE.CHAR, 220 * bytesPerChar);
            fields.Add("CONVEXIT", 5 * bytesPerChar, 0, RFCTYPE.CHAR, 328 * bytesPerChar); // Name of a conversion routine for input and output el
            fields.Add("FIELDTEXT", 60 * bytesPerChar, 0, RFCTYPE.CHAR, 341 * bytesPerChar);
            fields.Add("REPTEXT", 55 * bytesPerChar, 0, RFCTYPE.CHAR, 401 * bytesPerChar); // Short text for column header
            fields.Add("SCRTEXT_S", 10 * bytesPerChar, 0, RFCTYPE.CHAR, 456 * bytesPerChar);
            fields.Add("SCRTEXT_M", 20 * bytesPerChar, 0, RFCTYPE.CHAR, 466 * bytesPerChar);
            fields.Add("SCRTEXT_L", 40 * bytesPerChar, 0, RFCTYPE.CHAR, 486 * bytesPerChar);
            fields.Add("KEYFLAG", 1 * bytesPerChar, 0, RFCTYPE.CHAR, 526 * bytesPerChar);
            // The row length is given in characters and scaled like the offsets.
            fields.RowLength = 527 * bytesPerChar;

            function.Tables.Add(new RFCTable("DFIES_TAB", fields));

            return function;
        }

        public void RetrieveAllFields(IR3Connection connection, bool isSelected)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            RetrieveAllTableFields(connection, isSelected);
        }

        /// <summary>
        /// Calls the dictionary function for Name and replaces Fields with a new list. Fields and
        /// selections set earlier are discarded, and every field kept gets the given selection
        /// flag. Rows for which NewFromDfies returns null are skipped.
        /// </summary>
        private void RetrieveAllTableFields(IR3Connection connection, bool isSelected)
        {
            RFCFunction function = NewDdifFieldInfoGet(connection, Name);

            connection.Execute(function);
            RFCStructureCollection ddifFields = function.Tables["DFIES_TAB"].Rows;
            int count = ddifFields.Count;
            NamedList<TableField> fields = new NamedList<TableField>(count);
            // The Unicode flag of the connection is passed to each row's conversion.
            bool useByteOrder = connection.IsUnicode;
            for (int i = 0; i != count; ++i)
            {
                var field = TableField.NewFromDfies(this, ddifFields[i], useByteOrder);
                if (field == null)
                {
                    continue;
                }

                field.IsSelected = isSelected;
                fields.Add(field);
            }

            Fields = fields;
        }

        #endregion
        #region Helper functions

        /// <summary>
        /// Runs lazily: Fields and its count are read when enumeration starts, so fields added
        /// during enumeration are not visited.
        /// </summary>
        public IEnumerable<TableField> GetSelectedFields()
        {
            var f = Fields;
            if (f == null)
            {
                yield break;
            }
            else
            {
                int fieldsCount = f.Count;
                for (int i = 0; fieldsCount > i; ++i)
                {
                    var field = f[i];
                    if (field.IsSelected)
                    {
                        yield return field;
                    }
                }
            }
        }
        #endregion
        #region JSON conversion

        public override void ReadJsonProperty(JsonReader reader, string member)
        {
            switch (member)
            {
                case "name":
                    Name = reader.ReadString();
                    break;

                case "description":
                    Description = reader.ReadString();
                    break;

                case "fields":
                    // A fresh list replaces any earlier fields, and each field read is created
                    // with this table as its owner.
                    Fields = new NamedList<TableField>();
                    reader.AddObjects(() => new TableField(this), Fields);
                    break;

                case "isView":
                    IsView = reader.ReadBoolean();
                    break;

                default:
                    base.ReadJsonProperty(reader, member);
                    break;
            }
        }

        public override void WriteJsonFields(JsonWriter writer)
        {
            base.WriteJsonFields(writer);
            writer.Write("name", name);
            writer.Write("description", Description);
            // The cast selects the nullable Write overload for the flag.
            writer.Write("isView", (bool?)IsView);
            writer.Write("fields", Fields?.Cast<IJsonSerializable>());
        }
        #endregion
        #region Copying

        /// <summary>
        /// The copied fields are re-pointed at the copy; a null field list stays null.
        /// </summary>
        public object ObjectCopyDeep()
        {
            // Name goes through its setter again, so it is normalized once more.
            Table copy = new Table {
                Description = Description.CopyDeep(),
                Fields = Fields?.CopyDeep(),
                Name = Name.CopyDeep(),
                IsView = IsView
            };

            foreach (var field in copy.Fields ?? Enumerable.Empty<TableField>())
            {
                // The copied fields would otherwise still refer to the original table as their
                // owner.
                field.Table = copy;
            }

            return copy;
        }

        #endregion
    }
}
