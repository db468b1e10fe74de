/*
 * Holds an S7 data block counter as six boolean flags and two 16-bit short values.
 */
namespace Obdenix.S7.Types
{
    public struct S7DbCounter
    {
        internal bool _cu;
        internal bool _cd;
        internal bool _r;
        internal bool _ld;
        internal bool _qu;
        internal bool _qd;
        internal short _pv;
        internal short _cv;
    }
}
