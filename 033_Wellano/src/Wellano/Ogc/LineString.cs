/*
 * Declares the line string geometry over a list of coordinates. It implements
 * IWellKnownSerializable<LineString<T>> so a line string can be an element of a list, as in
 * MultiLineString<T>, where its Read consumes its own header before the points.
 */
namespace Wellano.Ogc
{
    public sealed class LineString<T> : Geometry<WellKnownSerializableList<T>>, IWellKnownSerializable<LineString<T>>
        where T : IWellKnownSerializable<T>, new()
    {
        public override string WktGeometryTag => "LINESTRING";
        public override WkbGeometryType WkbGeometryType => WkbGeometryType.LineString;
        
        LineString(in WellKnownSerializableList<T> points, in Srid? srid) : base(points, srid) { }

        public LineString() : this(new WellKnownSerializableList<T>(), null) { }
        
        public override Geometry<WellKnownSerializableList<T>> With(in WellKnownSerializableList<T> value,
            in Srid? maybeSrid) => new LineString<T>(value, maybeSrid);

        public EwkbReader Read(in EwkbReader reader, out LineString<T> t)
        {
            var r = base.Read(reader, out var g);
            // The cast holds because With on this class always builds a LineString<T>.
            t = (LineString<T>)g;
            return r;
        }
        EwkbReader IWellKnownSerializable<LineString<T>>.Read(in EwkbReader reader, out LineString<T> t) =>
            Read(reader, out t);
    }
}
