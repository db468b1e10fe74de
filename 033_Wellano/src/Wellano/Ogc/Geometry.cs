/*
 * Defines the base of all geometries: an optional SRID, a WKT tag, dimensions and a binary type,
 * with text and binary output. Geometry<T> holds a content value of type T and delegates text
 * output, binary writing and reading to it, adding the binary header on write and checking it on
 * read. FromBinary peeks at the header to build an empty geometry of the matching class and
 * coordinate type. That empty instance then reads the whole input from the start, and With returns
 * a new geometry holding the value read and its SRID.
 */
using System;
using System.Text;

namespace Wellano.Ogc
{
    public abstract class Geometry
    {
        public abstract string WktGeometryTag { get; }
        public abstract WkbDimensions WkbDimensions { get; }
        public abstract WkbGeometryType WkbGeometryType { get; }

        public abstract Geometry WithoutSrid();

        public Srid? Srid { get; }

        protected Geometry(in Srid? srid) => Srid = srid;

        /// <summary>
        /// Produces WKT such as "LINESTRING (1 2, 3 4)", or "LINESTRING EMPTY" for an empty list.
        /// </summary>
        public override string ToString()
        {
            var ret = new StringBuilder();
            ret.Append(WktGeometryTag);
            ret.Append(' ');
            AsText(ret);
            return ret.ToString();
        }

        public abstract void AsText(in StringBuilder builder);

        public byte[] ToBinary(in WkbByteOrder byteOrder)
        {
            var writer = new EwkbWriter(byteOrder);
            return AsBinary(writer).ToArray();
        }

        public abstract EwkbWriter AsBinary(in EwkbWriter writer);

        static Geometry New<T>(in WkbGeometryType geometryType) where T : struct, IWellKnownSerializable<T> =>
            geometryType switch
            {
                WkbGeometryType.Point => new Point<T>(),
                WkbGeometryType.LineString => new LineString<T>(),
                WkbGeometryType.Polygon => new Polygon<T>(),
                WkbGeometryType.MultiPoint => new MultiPoint<T>(),
                WkbGeometryType.MultiLineString => new MultiLineString<T>(),
                WkbGeometryType.MultiPolygon => new MultiPolygon<T>(),
                WkbGeometryType.CircularString => new CircularString<T>(),
                _ => throw new NotSupportedException(),
            };

        protected abstract Geometry Read(in EwkbReader reader);

        public static Geometry FromBinary(in byte[] ewkb)
        {
            var reader = new EwkbReader(ewkb);

            // The returned reader is discarded, so geometry.Read below starts again at offset 0
            // and reads the header a second time.
            reader.ReadHeader(out var dimensions, out var geometryType, out Srid? maybeSrid);

            Geometry geometry = dimensions switch
            {
                WkbDimensions.Xy => New<Xy>(geometryType),
                WkbDimensions.Z => New<Xyz>(geometryType),
                WkbDimensions.M => New<Xym>(geometryType),
                WkbDimensions.Zm => New<Xyzm>(geometryType),
                _ => throw new NotSupportedException()
            };

            return geometry.Read(reader);
        }
    }

    public abstract class Geometry<T> : Geometry
        where T : IWellKnownSerializable<T>
    {
        public abstract Geometry<T> With(in T value, in Srid? maybeSrid);
        /// <summary>
        /// Taken from the value, which for lists comes from the element type, so even an empty
        /// geometry reports its coordinate dimensions.
        /// </summary>
        public override WkbDimensions WkbDimensions => Value.WkbDimensions;

        public T Value { get; }

        protected Geometry(in T value, in Srid? srid) : base(srid) => Value = value;

        public override void AsText(in StringBuilder builder) => Value.AsText(builder);

        public override EwkbWriter AsBinary(in EwkbWriter writer) => Value.AsBinary(
            writer.AppendHeader(WkbDimensions, WkbGeometryType, Srid));

        public override Geometry WithoutSrid() => With(Value, null);

        public EwkbReader Read(in EwkbReader reader, out Geometry<T> geometry)
        {
            var ret = reader.ReadHeader(out var dimensions, out var geometryType, out var maybeSrid);

            // Also runs for nested items such as each polygon of a multipolygon, so an item whose
            // header names another type or other dimensions throws here.
            if (WkbDimensions != dimensions)
                throw new InvalidOperationException($"Expected {WkbDimensions} but found {dimensions}");

            if (WkbGeometryType != geometryType)
                throw new InvalidOperationException($"Expected {WkbGeometryType} but found {geometryType}");

            // Value serves only to dispatch the read; the result c replaces it in the new geometry
            // that With builds.
            ret = Value.Read(ret, out var c);

            geometry = With(c, maybeSrid);

            return ret;
        }

        protected override Geometry Read(in EwkbReader reader)
        {
            Read(reader, out var g);
            return g;
        }
    }
}
