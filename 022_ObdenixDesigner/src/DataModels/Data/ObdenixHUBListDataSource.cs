/*
 * Defines the plain data shapes a hub read works with. Sources are identified by name and an
 * optional flow list id. List sources are made of typed columns and of rows, which are lists of
 * cells keyed by column name. Sources and columns get value equality, so they can be compared or
 * used as keys in hashed collections.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Designer.DataModels.Data
{
    class ObdenixHUBDataSource : IEquatable<ObdenixHUBDataSource>
    {
        public string Name { get; set; }
        public int? FlowListID { get; set; }

        public ObdenixHUBDataSource Clone()
        {
            // Cloning a string returns the same instance. A null Name throws
            // NullReferenceException here.
            return new ObdenixHUBDataSource
                       {
                           Name = (string) Name.Clone(),
                           FlowListID = FlowListID
                       };
        }

        public bool Equals(ObdenixHUBDataSource other)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            // Both Name and FlowListID must match; two null ids count as equal under nullable ==.
            return Name == other.Name && FlowListID == other.FlowListID;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            if (obj.GetType() != GetType()) { return false; }
            return Equals((ObdenixHUBDataSource) obj);
        }

        public override int GetHashCode()
        {
            // The hash uses only Name. This stays consistent with Equals, since equal sources
            // share a Name, but sources that differ only by FlowListID get the same hash.
            return (Name != null ? Name.GetHashCode() : 0) * 397;
        }
    }

    class ObdenixHUBListDataSource
    {
        public string Name { get; set; }
        public ObdenixHUBDataSourceColumn[] Columns { get; set; }
        public ObdenixHUBDataSourceRow[] Items { get; set; }
    }

    class ObdenixHUBDataSourceColumn
    {
        public string Name { get; set; }
        public ListElementColumnInfoDataType Type { get; set; }
    }

    /// <summary>
    /// A row is a list of cells; a value is found by scanning for the cell whose Column matches.
    /// </summary>
    class ObdenixHUBDataSourceRow : List<ObdenixHUBDataSourceCell>
    {
    }

    class ObdenixHUBDataSourceCell
    {
        public string Column { get; set; }
        public object Value { get; set; }
    }

    class ObdenixHubDataSourceColumnEqualityComparer : System.Collections.Generic.IEqualityComparer<ObdenixHUBDataSourceColumn>
    {
        public bool Equals(ObdenixHUBDataSourceColumn x, ObdenixHUBDataSourceColumn y)
        {
            // Two nulls, or the same instance, are equal; exactly one null is not.
            if (ReferenceEquals(x, y)) { return true; }

            if (x == null || y == null) { return false; }

            return x.Name == y.Name && x.Type == y.Type;
        }

        public int GetHashCode(ObdenixHUBDataSourceColumn obj)
        {
            if (obj == null) { return 0; }

            // Combines the hashes of Name and Type, the two fields Equals compares; a null Name
            // contributes 0.
            return ((obj.Name != null ? obj.Name.GetHashCode() : 0) * 397) ^ obj.Type.GetHashCode();
        }
    }
}
