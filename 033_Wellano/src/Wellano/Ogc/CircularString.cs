/*
 * Declares the circular string geometry, a coordinate list tagged CIRCULARSTRING, whose text,
 * binary writing and reading all come from Geometry<T> over WellKnownSerializableList<T>; With
 * builds instances carrying coordinates and an SRID, since the full constructor is private.
 */
namespace Wellano.Ogc
{
    public sealed class CircularString<T> : Geometry<WellKnownSerializableList<T>>
        where T : struct, IWellKnownSerializable<T>
    {
        public override string WktGeometryTag => "CIRCULARSTRING";

        public override WkbGeometryType WkbGeometryType => WkbGeometryType.CircularString;

        CircularString(in WellKnownSerializableList<T> points, in Srid? srid) : base(points, srid) { }

        public CircularString() : this(new WellKnownSerializableList<T>(), null) { }

        public override Geometry<WellKnownSerializableList<T>> With(in WellKnownSerializableList<T> value, in Srid? maybeSrid) => new CircularString<T>(in value, in maybeSrid);
    }
}
