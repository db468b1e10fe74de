/*
 * An obsolete alias of DataErrorResult that adds no behavior beyond its two constructors.
 */
using System;

namespace Obdenix.ExtensionKit
{
    [Obsolete("This class is obsolete. Use DataErrorResult instead.")]
    public class ValidateResult : DataErrorResult
    {
        public ValidateResult() : base() { }

        public ValidateResult(ErrorCollection errors, WarningCollection warnings) : base(errors, warnings) { }
    }
}
