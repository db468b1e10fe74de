/*
 * Holds a timer's state as three internal int values and three internal bool flags.
 */
namespace Obdenix.S7.Types
{
    public struct S7DbTimer
    {
        #region Fields

        internal int _st;
        internal int _pt;
        internal int _et;
        internal bool _ru;
        internal bool _in;
        internal bool _q;

        #endregion Fields
    }

}
