/*
 * Declares the multi-line-string geometry over a list of line strings, each written and read with
 * its own header through LineString<T>. Its text looks like MULTILINESTRING ((1 2, 3 4), (5 6, 7
 * 8)), because nested line strings write only their coordinate lists, without a tag.
 */
using System.Collections.Generic;

namespace Wellano.Ogc
{
    public sealed class MultiLineString<T> : Geometry<WellKnownSerializableList<LineString<T>>>
        where T : IWellKnownSerializable<T>, new()
    {
        public override string WktGeometryTag => "MULTILINESTRING";
        public override WkbGeometryType WkbGeometryType => WkbGeometryType.MultiLineString;
        MultiLineString(in WellKnownSerializableList<LineString<T>> lineStrings, in Srid? srid) : base(lineStrings,
            srid) { }
        public MultiLineString() : this(new WellKnownSerializableList<LineString<T>>(), null) { }
        public MultiLineString(in IEnumerable<LineString<T>> value) : this(new WellKnownSerializableList<LineString<T>>(value), srid: null) { }
        public override Geometry<WellKnownSerializableList<LineString<T>>> With(
            in WellKnownSerializableList<LineString<T>> value,
            in Srid? maybeSrid) => new MultiLineString<T>(value, maybeSrid);
    }
}
