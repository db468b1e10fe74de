namespace Wellano.Ogc
{
    public sealed class Point<T> : Geometry<T>, IWellKnownSerializable<Point<T>>
        where T : struct, IWellKnownSerializable<T>
    {
        public override string WktGeometryTag => "POINT";
        public override WkbGeometryType WkbGeometryType => WkbGeometryType.Point;

        Point(in T value, in Srid? srid) : base(value, srid) { }

        public Point() : this(default(T), null) { }

        public Point(in T value) : this(value, srid: null) { }

        public override Geometry<T> With(in T value, in Srid? maybeSrid) => new Point<T>(value, maybeSrid);

        public override void AsText(in System.Text.StringBuilder builder)
        {
            builder.Append('(');
            base.AsText(builder);
            builder.Append(')');
        }

        public EwkbReader Read(in EwkbReader reader, out Point<T> t)
        {
            var r = base.Read(reader, out var g);
            t = (Point<T>)g;
            return r;
        }

        EwkbReader IWellKnownSerializable<Point<T>>.Read(in EwkbReader reader, out Point<T> t) => Read(reader, out t);
    }
}
