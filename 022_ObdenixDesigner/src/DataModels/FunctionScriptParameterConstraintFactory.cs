/*
 * Maps a function parameter type to the data constraint it needs: Number and String get their own
 * constraint classes, and any other type gets none.
 */
using System;

namespace Obdenix.Designer.DataModels
{
    public static class FunctionScriptParameterConstraintFactory
    {
        public static DataElementConstraint CreateFromType(FunctionScriptParameterType type)
        {
            return type switch
            {
                FunctionScriptParameterType.Number => new NumberElementConstraint(),
                FunctionScriptParameterType.String => new StringElementConstraint(),
                _ => null,
            };
        }

        /// <summary>
        /// Keeps the current constraint when its exact runtime type already fits, so its settings
        /// survive. For example, Number with an existing NumberElementConstraint returns it
        /// unchanged, and a switch to String returns a new StringElementConstraint. Boolean returns
        /// the current constraint only when it is null, otherwise null.
        /// </summary>
        public static DataElementConstraint CreateIfNecessary(DataElementConstraint currentConstraint, FunctionScriptParameterType parameterType)
        {
            var constraintType = parameterType switch
            {
                FunctionScriptParameterType.Number => typeof(NumberElementConstraint),
                FunctionScriptParameterType.String => typeof(StringElementConstraint),
                _ => null,
            };

            var currentConstraintType = currentConstraint?.GetType();
            if ((currentConstraintType == null && constraintType == null) || (currentConstraintType != null && currentConstraintType.Equals(constraintType)))
            {
                return currentConstraint;
            }

            return CreateFromType(parameterType);
        }
    }
}
