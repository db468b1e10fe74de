using Obdenix.Common;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Stores all relevant information about a parameter used in a function script.
    /// </summary>
    public class FunctionScriptParameterInfo : InfoObject
    {
        #region Public properties
        private string _parameterName;
        private FunctionScriptParameterType _parameterType;
        private bool _useConstraint;
        private DataElementConstraint _constraint;

        /// <summary>
        /// Gets or sets the parameter name.
        /// </summary>
        public string ParameterName
        {
            get => this._parameterName;
            set => this.SetProperty(value, ref this._parameterName, nameof(this.ParameterName));
        }

        /// <summary>
        /// Gets or sets the parameter type.
        /// </summary>
        public FunctionScriptParameterType ParameterType
        {
            get => this._parameterType;
            set => this.SetProperty(value, ref this._parameterType, nameof(this.ParameterType));
        }

        /// <summary>
        /// Gets or sets a value indicates whether constraint is used.
        /// </summary>
        public bool UseConstraint
        {
            get => this._useConstraint;
            set => this.SetProperty(value, ref this._useConstraint, nameof(this.UseConstraint));
        }

        /// <summary>
        /// Gets or sets the parameter constraint.
        /// </summary>
        public DataElementConstraint Constraint
        {
            get => this._constraint;
            set => this.SetProperty(value, ref this._constraint, nameof(this.Constraint));
        }
        #endregion Public properties

        #region Construction

        /// <summary>
        /// Creates a new instance of <see cref="FunctionScriptParameterInfo"/> class.
        /// </summary>
        public FunctionScriptParameterInfo()
        {
            // Initialize the properties
            this.ParameterName = string.Empty;
            this.Constraint = null;
            this.ParameterType = FunctionScriptParameterType.String;

            // Runs after ParameterType is set, so the factory sees the final type; Constraint is
            // null here, so the factory decides from the type alone.
            this.LoadConstraint();
        }
        #endregion Construction

        #region Public methods

        /// <summary>
        /// Creates the constraint object, if necessary.
        /// </summary>
        public void LoadConstraint()
        {
            // Create the constraints necessary for this function script parameter
            this.Constraint = FunctionScriptParameterConstraintFactory.CreateIfNecessary(this.Constraint, this.ParameterType);

            // Use the constraints only if a constraint is defined
            this.UseConstraint = this.Constraint != null && this.UseConstraint;
        }

        /// <summary>
        /// Validates the function script parameter info.
        /// </summary>
        /// <param name="messages">The message collection the warnings and errors should be added to.</param>
        public override void Validate(global::Obdenix.Designer.Core.ValidationResultCollection messages)
        {
            // Invoke the base method
            base.Validate(messages);
            // The cleaned name from the helper is discarded; only its pass or fail verdict and a
            // whitespace check decide the error.
            if (FunctionScriptHelper.ValidateFunctionOrParameterName(this.ParameterName, out string _) == false || string.IsNullOrWhiteSpace(this.ParameterName))
            {
                messages.AddError(ResourcesHelper.GetValue("FunctionScriptParameterInfo__0_IsNotAValidParameterName_", this.ParameterName));
            }
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Clones the overrided inherited properties.
        /// </summary>
        protected override object CloneOverride()
        {
            // Returns an empty instance; CloneProperties fills it afterwards.
            return new FunctionScriptParameterInfo();
        }

        /// <summary>
        /// Clones all properties of the current instance.
        /// </summary>
        /// <param name="clone">The clone, where all properties do have to be copied to.</param>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<FunctionScriptParameterInfo>(c =>
            {
                c.ParameterName = this.ParameterName;
                c.ParameterType = this.ParameterType;
                c.UseConstraint = this.UseConstraint;
                // The constraint is cloned rather than shared, so editing the clone's constraint
                // leaves the source untouched.
                c.Constraint = this.Constraint?.Clone() as DataElementConstraint;
            }));
        }
        #endregion Private methods
    }
}
