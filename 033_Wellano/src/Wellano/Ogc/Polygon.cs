/*
 * Declares the polygon geometry as a list of rings, each ring a list of coordinates. After the
 * header, the binary form is a ring count followed by a point count and the coordinates for each
 * ring, and the text nests parentheses as in POLYGON ((0 0, 1 0, 1 1, 0 0)). Implementing
 * IWellKnownSerializable<Polygon<T>> lets polygons be list elements in MultiPolygon<T>.
 */
namespace Wellano.Ogc
{
    public sealed class Polygon<T> : Geometry<WellKnownSerializableList<WellKnownSerializableList<T>>>,
        IWellKnownSerializable<Polygon<T>> where T : IWellKnownSerializable<T>, new()
    {
        public override string WktGeometryTag => "POLYGON";
        public override WkbGeometryType WkbGeometryType => WkbGeometryType.Polygon;
        
        Polygon(in WellKnownSerializableList<WellKnownSerializableList<T>> rings, in Srid? srid) : base(rings, srid)
        {
        }

        public Polygon() : this(new WellKnownSerializableList<WellKnownSerializableList<T>>(), null) { }
        
        public override Geometry<WellKnownSerializableList<WellKnownSerializableList<T>>> With(
            in WellKnownSerializableList<WellKnownSerializableList<T>> value, in Srid? maybeSrid) =>
            new Polygon<T>(value, maybeSrid);

        public EwkbReader Read(in EwkbReader reader, out Polygon<T> t)
        {
            var r = base.Read(reader, out var g);
            // The cast holds because With on this class always builds a Polygon<T>.
            t = (Polygon<T>)g;
            return r;
        }
        EwkbReader IWellKnownSerializable<Polygon<T>>.Read(in EwkbReader reader, out Polygon<T> t) =>
            Read(reader, out t);
    }
}
