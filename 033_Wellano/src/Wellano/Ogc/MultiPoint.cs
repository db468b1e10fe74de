using System.Collections.Generic;

namespace Wellano.Ogc
{
    public sealed class MultiPoint<T> : Geometry<WellKnownSerializableList<Point<T>>>
        where T : struct, IWellKnownSerializable<T>
    {
        public override string WktGeometryTag => "MULTIPOINT";
        public override WkbGeometryType WkbGeometryType => WkbGeometryType.MultiPoint;

        MultiPoint(in WellKnownSerializableList<Point<T>> points, in Srid? srid) : base(points, srid) { }

        public MultiPoint() : this(new WellKnownSerializableList<Point<T>>(), null) { }

        public MultiPoint(in IEnumerable<Point<T>> value) : this(new WellKnownSerializableList<Point<T>>(value), srid: null) { }

        public override Geometry<WellKnownSerializableList<Point<T>>> With(in WellKnownSerializableList<Point<T>> value,
            in Srid? maybeSrid) => new MultiPoint<T>(value, maybeSrid);
    }
}
