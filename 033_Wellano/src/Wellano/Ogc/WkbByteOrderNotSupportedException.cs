/*
 * Reports an unrecognized byte-order byte, formatting the message with the invariant culture, as
 * in "Byte order 5 not supported.".
 */
using System;
using static System.FormattableString;

namespace Wellano.Ogc
{
    public class WkbByteOrderNotSupportedException : NotSupportedException
    {
        public WkbByteOrderNotSupportedException(in byte byteOrder) :
            base(Invariant($"Byte order {byteOrder} not supported.")) { }
    }
}
