/*
 * Bit flags for key modifiers that can be combined: Shift | Control gives 3, and Alt | Windows
 * gives 12.
 */
using System;

namespace Obdenix.Runtime
{
    [Flags]
    public enum VKeyModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Windows = 8
    }
}
