/*
 * Pairs one field of a join's left table with one field of its right table, and keeps a reference
 * to the owning join for checks and name lookups. The public constructor requires each field to
 * belong to the join's matching table. CopyDeepAndUpdateReferences rebuilds a mapping for another
 * definition by resolving table and field names. During JSON reading, field names are resolved
 * through the join's current tables, and the static Replace helpers later move those fields onto
 * the real tables once the join learns the table names.
 */
using System;
using Wellano.Common;
using Wellano.Extractors.Common;
using Wellano.Json;

namespace Wellano.Extractors.Table
{
    internal sealed class JoinFieldMapping : JsonSerializableObject, IDeepCopyable
    {
        /// <summary>
        /// Owning join; its LeftTable and RightTable decide where names read from JSON are looked
        /// up.
        /// </summary>
        private readonly Join join;

        public TableField LeftField
        {
            get;
            set;
        }

        public TableField RightField
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new join field mapping with default properties for the specified join.
        /// </summary>
        /// <param name="join">The join.</param>
        public JoinFieldMapping(Join join)
        {
            this.join = join ?? throw new ArgumentNullException(nameof(join));
        }

        /// <summary>
        /// Initializes a new deep copy of an existing join field mapping.
        /// </summary>
        /// <param name="template">The template.</param>
        private JoinFieldMapping(JoinFieldMapping template)
            : this(template, template.join)
        {
        }

        /// <summary>
        /// Reuses the template's field instances; the public constructor checks them against the
        /// given join's tables.
        /// </summary>
        private JoinFieldMapping(JoinFieldMapping template, Join join)
            : this(join, template.LeftField, template.RightField) { }

        /// <summary>
        /// Initializes a new join field mapping with the specified properties.
        /// </summary>
        /// <param name="join">The join.</param>
        public JoinFieldMapping(Join join, TableField leftField, TableField rightField)
            : this(join)
        {
            if (leftField == null)
            {
                throw new ArgumentNullException(nameof(leftField));
            }

            if (rightField == null)
            {
                throw new ArgumentNullException(nameof(rightField));
            }

            // These are reference comparisons. RightTable falls back to the left table, so in a
            // self join both fields must come from the left table.
            if (join.LeftTable != leftField.Table)
            {
                throw new ArgumentException("Left field must be part of left table.");
            }

            if (join.RightTable != rightField.Table)
            {
                throw new ArgumentException("Right field must be part of right table.");
            }

            LeftField = leftField;
            RightField = rightField;
        }

        /// <summary>
        /// Resolves the tables by the current fields' table names, then the fields by name in the
        /// target definition; any miss throws InvalidOperationException. The given join must
        /// already hold those same table instances, or the constructor rejects the fields.
        /// </summary>
        public JoinFieldMapping CopyDeepAndUpdateReferences(TableExtractionDefinition definition, Join join)
        {
            if (!definition.Tables.TryGetValue(LeftField.Table.Name, out Table leftTable))
            {
                throw new InvalidOperationException("Definition does not contain required table.");
            }

            if (!definition.Tables.TryGetValue(RightField.Table.Name, out Table rightTable))
            {
                throw new InvalidOperationException("Definition does not contain required table.");
            }

            if (!leftTable.Fields.TryGetValue(LeftField.Name, out TableField leftField))
            {
                throw new InvalidOperationException("Definition does not contain required field.");
            }

            if (!rightTable.Fields.TryGetValue(RightField.Name, out TableField rightField))
            {
                throw new InvalidOperationException("Definition does not contain required field.");
            }

            return new JoinFieldMapping(join, leftField, rightField);
        }

        public object ObjectCopyDeep()
        {
            return new JoinFieldMapping(this);
        }

        /// <summary>
        /// If the new table already has a field with the old field's name, that field is returned
        /// and the old one is dropped. Otherwise the old field moves into the new table. A null
        /// field list on the new table is first replaced with an empty one.
        /// </summary>
        private TableField ReplaceTable(Table newTable, TableField oldField)
        {
            var fields = newTable.Fields;
            if (newTable.Fields == null)
            {
                fields = new NamedList<TableField>();
                newTable.Fields = fields;
            }
            else
            {
                if (fields.TryGetValue(oldField.Name, out TableField existingField))
                {
                    return existingField;
                }
            }

            oldField.Table = newTable;
            fields.Add(oldField);
            return oldField;
        }

        /// <summary>
        /// Has the callback signature that Join.UpdateTable expects for the left side; the
        /// right-side variant below does the same for RightField.
        /// </summary>
        internal static void ReplaceLeftTable(JoinFieldMapping mapping, Table newTable)
        {
            mapping.LeftField = mapping.ReplaceTable(newTable, mapping.LeftField);
        }

        internal static void ReplaceRightTable(JoinFieldMapping mapping, Table newTable)
        {
            mapping.RightField = mapping.ReplaceTable(newTable, mapping.RightField);
        }

        public override void ReadJsonProperty(JsonReader reader, string member)
        {
            switch (member)
            {
                case "leftFieldName":
                    // The join makes both tables non-null before mappings are read, so a field is
                    // found or created by name.
                    LeftField = join.LeftTable.GetOrAddField(reader.ReadString());
                    break;

                case "rightFieldName":
                    RightField = join.RightTable.GetOrAddField(reader.ReadString());
                    break;

                default:
                    base.ReadJsonProperty(reader, member);
                    break;
            }
        }

        public override bool ReadJson(JsonReader reader)
        {
            if (!base.ReadJson(reader))
            {
                return false;
            }

            // A missing rightFieldName means the same name as the left field, which mirrors the
            // writer below.
            RightField ??= join.RightTable.GetOrAddField(LeftField.Name);
            return true;
        }

        public override void WriteJsonFields(JsonWriter writer)
        {
            base.WriteJsonFields(writer);

            string leftFieldName = LeftField.Name;
            writer.Write("leftFieldName", leftFieldName);
            string rightFieldName = RightField.Name;
            // The comparison is ordinal, so names that differ only in case are written as two
            // names.
            if (!leftFieldName.Equals(rightFieldName, StringComparison.Ordinal))
            {
                writer.Write("rightFieldName", rightFieldName);
            }
        }
    }
}
