/*
 * Holds a counter's state as six internal bool flags and two internal short values.
 */
namespace Obdenix.S7.Types
{
    public struct S7DbCounter
    {
        #region Fields

        internal bool _cu;
        internal bool _cd;
        internal bool _r;
        internal bool _ld;
        internal bool _qu;
        internal bool _qd;
        internal short _pv;
        internal short _cv;

        #endregion Fields
    }
}
