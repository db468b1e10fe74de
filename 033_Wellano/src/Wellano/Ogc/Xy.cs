/*
 * Represents a two-dimensional coordinate written in binary as two doubles and in text as "X Y",
 * and read back as the same two doubles through the reader it is given. Read and the explicit
 * interface members forward to the public methods, so WellKnownSerializableList<Xy> can call them
 * through an empty instance.
 */
using System.Text;
using static System.FormattableString;

namespace Wellano.Ogc
{
    public readonly struct Xy : IWellKnownSerializable<Xy>
    {
        public WkbDimensions WkbDimensions => WkbDimensions.Xy;
        public double X { get; }
        public double Y { get; }

        public Xy(in double x, in double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// G17 with the invariant culture gives digits that round-trip and a period as the decimal
        /// separator, e.g. "0.10000000000000001 2".
        /// </summary>
        public void AsText(in StringBuilder builder) => builder.Append(
            Invariant($"{X:G17} {Y:G17}"));

        public EwkbWriter AsBinary(in EwkbWriter writer) => writer.Append(X).Append(Y);

        public EwkbReader Read(in EwkbReader reader, out Xy xy) => FromBinary(reader, out xy);
        
        public static EwkbReader FromBinary(in EwkbReader reader, out Xy xy)
        {
            var r = reader.ReadDouble(out double x).ReadDouble(out double y);
            xy = new Xy(x, y);
            return r;
        }

        void IWellKnownSerializable<Xy>.AsText(in StringBuilder builder) => AsText(builder);
        EwkbWriter IWellKnownSerializable<Xy>.AsBinary(in EwkbWriter writer) => AsBinary(writer);
        EwkbReader IWellKnownSerializable<Xy>.Read(in EwkbReader reader, out Xy t) => Read(reader, out t);
    }
}
