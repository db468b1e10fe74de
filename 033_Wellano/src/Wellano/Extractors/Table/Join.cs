/*
 * Describes one join between two tables of a table extraction definition: its operator, its left
 * and right tables, and the field pairs that link them. A null right table stands for the left
 * table itself, so every path that sets or reads the right table handles that case. Changing
 * either table through its property empties the mappings. JSON reading builds the join step by
 * step. Mappings that arrive before the table names go into placeholder tables, which UpdateTable
 * later merges into the definition's tables through the JoinFieldMapping replace callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wellano.Common;
using Wellano.Extractors.Common;
using Wellano.Json;

namespace Wellano.Extractors.Table
{
    internal sealed class Join : JsonSerializableObject, IDeepCopyable
    {
        /// <summary>
        /// Owning definition; table names read from JSON are resolved against its Tables list and
        /// added to it when missing.
        /// </summary>
        private readonly TableExtractionDefinition definition;
        /// <summary>
        /// Null stands for the default operator value, so a default operator and an unset one are
        /// stored alike.
        /// </summary>
        private JoinOperator? joinOperator;
        private Table leftTable;
        private Table rightTable;

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        /// <value>The operator.</value>
        public JoinOperator JoinOperator
        {
            get
            {
                return joinOperator.GetValueOrDefault();
            }
            set
            {
                // Setting the default enum value stores null, and the getter turns null back into
                // the default, so callers see the same value either way.
                joinOperator = value != default(JoinOperator) ? value : (JoinOperator?)null;
            }
        }

        /// <summary>
        /// Gets or sets the left table of the join.
        /// </summary>
        /// <value>The left table of the join.</value>
        public Table LeftTable
        {
            get
            {
                return leftTable;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Assigning the current table again keeps the existing mappings.
                if (leftTable == value)
                {
                    return;
                }

                // An unset right table means "same as left". Pinning it to the old left table
                // keeps the right side unchanged when the left one moves. On the first assignment
                // leftTable is still null, so rightTable stays null.
                if (rightTable == null)
                {
                    rightTable = leftTable;
                }

                leftTable = value;
                // The mappings refer to fields of the old table, so they are dropped.
                FieldMappings.Clear();
            }
        }

        /// <summary>
        /// Gets or sets the right table of the join.
        /// It defaults to the left table if not set.
        /// </summary>
        /// <value>The right table of the join.</value>
        public Table RightTable
        {
            get
            {
                return rightTable ?? leftTable;
            }
            set
            {
                // Both the stored right table and the implicit one (null meaning left) count as
                // unchanged, so such assignments keep the mappings.
                if (value == rightTable || (rightTable == null && value == leftTable))
                {
                    return;
                }

                // Passing the left table stores null, which keeps a single representation for a
                // self join; any real change empties the mappings.
                rightTable = value == leftTable ? null : value;
                FieldMappings.Clear();
            }
        }

        /// <summary>
        /// Initializes a new deep copy of an existing join.
        /// </summary>
        /// <param name="template">The template.</param>
        private Join(Join template)
            : this(template.definition, template.leftTable, template.rightTable, template.JoinOperator)
        {
            // The mappings are assigned after the chained constructor runs, because its LeftTable
            // assignment clears them.
            FieldMappings = template.FieldMappings.CopyDeep();
        }

        public IList<JoinFieldMapping> FieldMappings
        {
            get;
            private set;
        } = new List<JoinFieldMapping>();

        public Join(TableExtractionDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            this.definition = definition;
        }

        /// <summary>
        /// Both tables must already belong to the definition, and a null right table makes the join
        /// use the left table on both sides. The left table is set first so the right setter can
        /// compare against it; a right table equal to the left is stored as null.
        /// </summary>
        public Join(TableExtractionDefinition definition, Table leftTable, Table rightTable, JoinOperator joinOperator)
            : this(definition)
        {
            if (leftTable == null)
            {
                throw new ArgumentNullException(nameof(leftTable));
            }

            IList<Table> tables = this.definition.Tables;
            if (!tables.Contains(leftTable))
            {
                throw new ArgumentException("table not found in definition", nameof(leftTable));
            }

            if (rightTable != null && !tables.Contains(rightTable))
            {
                throw new ArgumentException("table not found in definition", nameof(rightTable));
            }

            LeftTable = leftTable;
            RightTable = rightTable;
            JoinOperator = joinOperator;
        }

        /// <summary>
        /// Builds an equivalent join for another definition by looking up its tables by name and
        /// throws InvalidOperationException when a name is missing. RightTable is used so an
        /// implicit right table resolves to the left table's name. The mappings are added after
        /// construction because the constructor's LeftTable assignment clears them. Each mapping is
        /// rebuilt against the copy so its fields belong to the copy's tables.
        /// </summary>
        public Join CopyDeepAndUpdateReferences(TableExtractionDefinition definition)
        {
            if (!definition.Tables.TryGetValue(leftTable.Name, out Table newLeftTable))
            {
                throw new InvalidOperationException("Definition does not contain table '" + leftTable.Name + "'");
            }

            if (!definition.Tables.TryGetValue(RightTable.Name, out Table newRightTable))
            {
                throw new InvalidOperationException("Definition does not contain table '" + RightTable.Name + "'");
            }

            Join copy = new Join(definition, newLeftTable, newRightTable, JoinOperator);
            foreach (JoinFieldMapping mapping in FieldMappings)
            {
                copy.FieldMappings.Add(mapping.CopyDeepAndUpdateReferences(definition, copy));
            }

            return copy;
        }

        public object ObjectCopyDeep()
        {
            return new Join(this);
        }

        /// <summary>
        /// Resolves a table name read from JSON. If the definition already has that table and a
        /// placeholder exists, replace moves every mapping onto the existing table and the
        /// placeholder is dropped. Otherwise the placeholder, or a new table when there is none,
        /// takes the name and is added to the definition. Example: mappings read first put field A
        /// into a placeholder; leftTableName ORDERS then finds ORDERS in the definition, so each
        /// LeftField becomes ORDERS's field A, which is moved there if missing.
        /// </summary>
        private Table UpdateTable(string name, Table joinTable, Action<JoinFieldMapping, Table> replace)
        {
            var tables = definition.Tables;
            // A definition without a table list gets a new empty one, so there is nothing to look
            // up.
            if (definition.Tables == null)
            {
                tables = new NamedList<Table>();
                definition.Tables = tables;
            }
            else
            {
                if (tables.TryGetValue(name, out Table existingTable))
                {
                    if (joinTable != null)
                    {
                        foreach (JoinFieldMapping mapping in FieldMappings)
                        {
                            replace(mapping, existingTable);
                        }
                    }

                    return existingTable;
                }
            }

            if (joinTable == null)
            {
                joinTable = new Table();
            }

            joinTable.Name = name;
            tables.Add(joinTable);
            return joinTable;
        }

        public override void ReadJsonProperty(JsonReader reader, string member)
        {
            switch (member)
            {
                case "leftTableName":
                    leftTable = UpdateTable(reader.ReadString(), leftTable, JoinFieldMapping.ReplaceLeftTable);
                    // Reading the same name for both sides yields the same instance, which is
                    // stored as a null right table.
                    if (rightTable == leftTable)
                    {
                        rightTable = null;
                    }

                    break;

                case "rightTableName":
                    // When rightTable is still null, no placeholder exists and no mapping is
                    // moved; the named table is used as it is.
                    rightTable = UpdateTable(reader.ReadString(), rightTable, JoinFieldMapping.ReplaceRightTable);
                    if (rightTable == leftTable)
                    {
                        rightTable = null;
                    }

                    break;

                case "fieldMappings":
                    // Mappings can precede the table names in JSON, so placeholder tables hold
                    // their fields until the names arrive.
                    // A null right table after the left name was read means the same table.
                    if (rightTable == null && leftTable == null)
                    {
                        rightTable = new Table();
                    }

                    if (leftTable == null)
                    {
                        leftTable = new Table();
                    }

                    // Each mapping is created with this join and resolves its field names through
                    // LeftTable and RightTable, which is why both are made non-null above.
                    FieldMappings = reader.ReadObjects(() => new JoinFieldMapping(this));
                    break;

                case "joinOperator":
                    JoinOperator = reader.ReadEnum<JoinOperator>();
                    break;

                default:
                    base.ReadJsonProperty(reader, member);
                    break;
            }
        }

        public override void WriteJsonFields(JsonWriter writer)
        {
            // A null operator field, meaning the default value, is passed as a null Enum.
            writer.Write("joinOperator", (Enum)joinOperator);
            // Requires a left table to be set.
            writer.Write("leftTableName", leftTable.Name);
            // A right table equal to the left is held as null, so its name is written as null.
            writer.Write("rightTableName", rightTable?.Name);
            writer.Write("fieldMappings", FieldMappings?.Cast<IJsonSerializable>());
        }
    }
}
