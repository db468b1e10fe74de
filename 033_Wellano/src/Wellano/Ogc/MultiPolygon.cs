/*
 * Declares the multi-polygon geometry over a list of Polygon<T> items. When written, each polygon
 * carries its own header followed by its rings, and when read, each item header must name a
 * polygon with matching dimensions. The sequence constructor keeps the given sequence as the list
 * contents.
 */
using System.Collections.Generic;

namespace Wellano.Ogc
{
    public sealed class MultiPolygon<T> : Geometry<WellKnownSerializableList<Polygon<T>>>
        where T : IWellKnownSerializable<T>, new()
    {
        public override string WktGeometryTag => "MULTIPOLYGON";
        public override WkbGeometryType WkbGeometryType => WkbGeometryType.MultiPolygon;

        MultiPolygon(in WellKnownSerializableList<Polygon<T>> items, in Srid? srid) : base(items, srid) { }

        public MultiPolygon() : this(new WellKnownSerializableList<Polygon<T>>(), null) { }

        public MultiPolygon(in IEnumerable<Polygon<T>> value) : this(new WellKnownSerializableList<Polygon<T>>(value), srid: null) { }

        public override Geometry<WellKnownSerializableList<Polygon<T>>> With(in WellKnownSerializableList<Polygon<T>> value, in Srid? maybeSrid) => new MultiPolygon<T>(value, maybeSrid);
    }
}
