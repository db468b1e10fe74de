using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Main data container for a generic function script.
    /// </summary>
    public class FunctionScript
    {
        /// <summary>
        /// Gets or sets the name of this function script.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the optional description of this function script.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this function script is a shared function.
        /// </summary>
        public bool IsSharedFunction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this function script function is visible in the basic API.
        /// </summary>
        public bool IsUserVisible { get; set; }

        /// <summary>
        /// Gets or sets the pre-function script code statement of this function script.
        /// The pre-function script code statement is a script statement that is defined outside the function (before the `function` keyword).
        /// </summary>
        public string PreFunctionStatement { get; set; }

        /// <summary>
        /// Gets or sets the script code of this function script.
        /// The script code is the inner content of the lua function definition.
        /// </summary>
        public string Script { get; set; }

        /// <summary>
        /// Gets or sets the return type of this function script. This is currently UNUSED.
        /// </summary>
        public FunctionScriptParameterType ReturnType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether parameters of this function script shall be checked in runtime.
        /// The parameter check is a runtime function insertion by the <see cref="ExecutableScript"/> property that aborts the function before is actually executed
        /// when the runtime check detects a parameter value that does not conform with the constraints of the assigned parameter (<see cref="FunctionScriptParameter.Constraint"/>).
        /// </summary>
        public bool CheckParametersInRuntime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether flow triggers shall be triggered after the run of this function.
        /// The triggering of the flows is directly inversed into the <see cref="ExecutableScript"/> result.
        /// </summary>
        public bool CheckFlowTriggersInRuntime { get; set; }

        /// <summary>
        /// Gets the Lua script code of the function that can be evaluated by MoonSharp, a module of the script engine.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string ExecutableScript => GetExecutableScript();

        /// <summary>
        /// Gets the list of input parameters of the function.
        /// </summary>
        public FunctionScriptParameterCollection Parameters { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionScript"/> class.
        /// </summary>
        public FunctionScript()
        {
            IsSharedFunction = false;
            Parameters = new FunctionScriptParameterCollection();
        }

        /// <summary>
        /// Generates the complete script statement that defines this function.
        /// The generated statement contains code insertions depending on the settings of <see cref="FunctionScript"/> instance.
        /// Generally can the generated script code be evaluated by MoonSharp, a module of the script engine.
        /// </summary>
        /// <returns>
        /// Returns the generated script.
        /// </returns>
        private string GetExecutableScript()
        {
            string funcStatement = "function " + (this.Name ?? String.Empty);
            string funcParams = "(";
            foreach (var param in this.Parameters)
            {
                // A comma is added only once the list holds more than the opening bracket, so no
                // leading comma appears.
                if (!string.IsNullOrEmpty(funcParams) && !funcParams.Equals("("))
                {
                    funcParams += ", ";
                }

                funcParams += param.ParameterName;
            }
            funcParams += ")";

            string preDef = String.Empty;
            if (!string.IsNullOrEmpty(this.PreFunctionStatement))
            {
                preDef = this.PreFunctionStatement + "\n";
            }

            string checkFuncParamsCall = null;
            string checkFlowTriggersCall = null;
            // The parameter check is inserted only if at least one parameter actually uses a
            // constraint.
            if (this.CheckParametersInRuntime && this.Parameters.Count > 0)
            {
                if (this.Parameters.Any(p => p.UseConstraint))
                {
                    // note: must stay in this format so existing projects keep functioning
                    checkFuncParamsCall = $" __internal__.__checkfuncparams__('{this.Name}', {funcParams.Trim(new char[] { '(', ')' })})";
                }
            }

            // With flow triggers the body is wrapped so the trigger check runs in the finally
            // callback even if the body fails, and the body's result is returned; in this form
            // the parameter check call is not inserted.
            if (this.CheckFlowTriggersInRuntime)
            {
                checkFlowTriggersCall = " __internal__.__checkflowtriggers__('" + this.Name + "')";
                return $"{preDef}{funcStatement}{funcParams} return __internal__.__with_finally__(function()\n{this.Script ?? string.Empty}\nend, function(){checkFlowTriggersCall} end)\nend";
            }
            return $"{preDef}{funcStatement}{funcParams}{checkFuncParamsCall}{checkFlowTriggersCall}\n{this.Script ?? string.Empty}\nend";
        }

        /// <summary>
        /// Returns this same instance unless some constraint is scripted; otherwise a copy with
        /// constraints resolved, leaving the original untouched.
        /// </summary>
        public async Task<FunctionScript> GetWithResolvedConstraintsAsync()
        {
            if (Parameters == null || !Parameters.Any(p => p.UseConstraint && ConstraintScriptHelper.IsScripted(p.Constraint)))
            {
                return this;
            }

            var resolved = new FunctionScript { Name = Name, Description = Description, IsSharedFunction = IsSharedFunction, IsUserVisible = IsUserVisible, PreFunctionStatement = PreFunctionStatement, Script = Script, ReturnType = ReturnType, CheckParametersInRuntime = CheckParametersInRuntime, CheckFlowTriggersInRuntime = CheckFlowTriggersInRuntime };

            foreach (var param in this.Parameters)
            {
                resolved.Parameters.Add(new FunctionScriptParameter
                {
                    ParameterName = param.ParameterName,
                    ParameterType = param.ParameterType,
                    UseConstraint = param.UseConstraint,
                    Constraint = (param.UseConstraint && param.Constraint != null) ? (await ConstraintScriptHelper.ResolveAsync(param.Constraint, this.GetConstraintScriptId(param)).ConfigureAwait(false)) : param.Constraint
                });
            }

            return resolved;
        }

        public bool CheckFunctionParameters(Dictionary<string, object> parameters, out string errorMessage)
        {
            return CheckFunctionParameters(parameters, param => ConstraintScriptHelper.Resolve(param.Constraint, this.GetConstraintScriptId(param)), out errorMessage);
        }

        public async Task<(bool success, string errorMessage)> CheckFunctionParametersAsync(Dictionary<string, object> parameters)
        {
            // Constraints are resolved up front because the shared check takes a synchronous
            // resolver.
            var resolvedConstraints = new Dictionary<string, ElementConstraint>(StringComparer.Ordinal);
            foreach (var param in this.Parameters.Where(p => p.UseConstraint && p.Constraint != null))
            {
                resolvedConstraints[param.ParameterName] = await ConstraintScriptHelper.ResolveAsync(param.Constraint, this.GetConstraintScriptId(param)).ConfigureAwait(false);
            }

            bool success = CheckFunctionParameters(parameters, param => (resolvedConstraints.TryGetValue(param.ParameterName, out var resolved)) ? resolved : param.Constraint, out var errorMessage);
            return (success, errorMessage);
        }

        public string GetConstraintScriptId(FunctionScriptParameter parameter) => $"funcconstraint {this.Name} {parameter?.ParameterName}";

        /// <summary>
        /// Every declared parameter must be present in the dictionary, even without a constraint;
        /// extra entries are ignored. The first failure stops the check.
        /// </summary>
        private bool CheckFunctionParameters(Dictionary<string, object> parameters, Func<FunctionScriptParameter, ElementConstraint> resolveConstraint, out string errorMessage)
        {
            foreach (FunctionScriptParameter param in this.Parameters)
            {
                if (!parameters.ContainsKey(param.ParameterName))
                {
                    // No value was specified for the parameter param.ParameterName.
                    errorMessage = $"No value was specified for the parameter {param.ParameterName}.";
                    return false;
                }

                var paramValue = parameters[param.ParameterName];
                if (param.UseConstraint)
                {
                    if (param.Constraint?.Value != null)
                    {
                        // If resolving yields nothing, the unresolved constraint value is used
                        // instead.
                        var constraint = resolveConstraint(param)?.Value ?? param.Constraint.Value;

                        // Check whether we have a constraint type as regex. If so we do not check against values, but check the regex.
                        if (constraint is StringConstraintRegex regexConstraint)
                        {
                            // Regex type constraint, use regex for matching.
                            if (!Regex.IsMatch(paramValue?.ToString() ?? "", regexConstraint.Regex))
                            {
                                errorMessage = $"The value '{paramValue}' does not match the regex constraint.";
                                return false;
                            }
                        }
                        else
                        {
                            // Values are compared as strings, with null treated as empty, so 1 and
                            // "1" match.
                            bool containsValue = constraint.GetConstraintValues().Any(v => (v?.ToString() ?? "") == (paramValue?.ToString() ?? ""));

                            if (!containsValue)
                            {
                                // The given value does not match the constraint of parameter param.ParameterName.
                                errorMessage = $"The given value ({paramValue ?? "nil"}) does not match the constraint of parameter {param.ParameterName}.";
                                return false;
                            }
                        }
                    }
                }
            }

            errorMessage = null;
            return true;
        }
    }
}
