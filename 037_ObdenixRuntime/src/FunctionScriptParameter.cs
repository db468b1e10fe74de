namespace Obdenix.Runtime
{
    /// <summary>
    /// Describes a single parameter of a <see cref="FunctionScript"/> instance.
    /// </summary>
    public class FunctionScriptParameter
    {
        /// <summary>
        /// Gets or sets the name of the function parameter.
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Gets or sets the type of the function parameter. This value is only used for informative purposes in the editor.
        /// The actual 'type' of the function parameter can be defined with the constraints option.
        /// </summary>
        public FunctionScriptParameterType ParameterType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the constraint definition is used at runtime.
        /// If true the script engine checks the given values of the function parameter and aborts the function run if a constraint is found.
        /// </summary>
        public bool UseConstraint { get; set; }

        /// <summary>
        /// Gets or sets the constraint definition of the parameter.
        /// A constraint is fixed list of values that are applicable for parameter or a regular expression.
        /// </summary>
        public ElementConstraint Constraint { get; set; }
    }
}
