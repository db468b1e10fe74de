namespace Wellano.Ogc
{
    /// <summary>
    /// Byte order marker that starts every well-known binary geometry.
    /// </summary>
    public enum WkbByteOrder : byte
    {
        /// <summary>Big endian.</summary>
        Xdr = 0,
        /// <summary>Little endian.</summary>
        Ndr = 1,
    }

    /// <summary>
    /// Offset that the dimensions add to the geometry type code, for example Z (1000) plus polygon (3) gives 1003.
    /// </summary>
    public enum WkbDimensions : uint
    {
        Xy = 0,
        Z = 1000,
        M = 2000,
        Zm = 3000,
    }

    /// <summary>
    /// Base geometry type code of well-known binary.
    /// </summary>
    public enum WkbGeometryType : uint
    {
        Point = 1,
        LineString = 2,
        Polygon = 3,
        MultiPoint = 4,
        MultiLineString = 5,
        MultiPolygon = 6,
        GeometryCollection = 7,
        CircularString = 8,
    }

    /// <summary>
    /// Spatial reference system id that extended well-known binary carries after the type code.
    /// </summary>
    public enum Srid : uint
    {
        Wgs84 = 4326,
        WebMercator = 3857,
    }
}
