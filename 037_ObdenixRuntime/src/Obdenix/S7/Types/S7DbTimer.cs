/*
 * Holds an S7 data block timer as three int values and three boolean flags.
 */
namespace Obdenix.S7.Types
{
    public struct S7DbTimer
    {
        internal int _st;
        internal int _pt;
        internal int _et;
        internal bool _ru;
        internal bool _in;
        internal bool _q;
    }
}
