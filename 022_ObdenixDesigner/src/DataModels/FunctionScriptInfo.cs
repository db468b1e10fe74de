/*
 * Models a user-defined script function and turns it into runnable script text. Its settings are
 * change-notifying properties: description, sharing, visibility, a statement placed before the
 * function, typed parameters, a return type and runtime checks. ExecutableScript wraps Script in a
 * header built from Name and the parameter names and closes it with "end". The constructor starts
 * Parameters as an empty collection, and comment building, validation, cloning and script output
 * read it without a null check.
 */
using System.ComponentModel;
using System.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;
using Newtonsoft.Json;

namespace Obdenix.Designer.DataModels
{
    public class FunctionScriptInfo : ScriptInfo
    {
        /// <summary>
        /// Defaults are not shared, visible to users, no return type, no parameters and no runtime
        /// checks; Description and PreFunctionStatement start as null.
        /// </summary>
        public FunctionScriptInfo() : base()
        {
            IsSharedFunction = false;
            IsUserVisible = true;
            ReturnType = FunctionScriptParameterType.None;
            Parameters = new FunctionScriptParameterInfoCollection();
            CheckParametersInRuntime = false;
            CheckFlowTriggersInRuntime = false;
        }

        private string _description;
        public string Description
        {
            get => _description;
            set => SetProperty(value, ref _description);
        }

        private bool _isSharedFunction;
        public bool IsSharedFunction
        {
            get => _isSharedFunction;
            set => SetProperty(value, ref _isSharedFunction);
        }

        private bool _isUserVisible;
        public bool IsUserVisible
        {
            get => _isUserVisible;
            set => SetProperty(value, ref _isUserVisible);
        }

        private string _preFunctionStatement;
        public string PreFunctionStatement
        {
            get => _preFunctionStatement;
            set => SetProperty(value, ref _preFunctionStatement);
        }

        private FunctionScriptParameterInfoCollection _parameters;
        public FunctionScriptParameterInfoCollection Parameters
        {
            get => _parameters;
            set => SetProperty(value, ref _parameters, true);
        }

        private FunctionScriptParameterType _returnType;
        public FunctionScriptParameterType ReturnType
        {
            get => _returnType;
            set => SetProperty(value, ref _returnType);
        }

        private bool _checkParametersInRuntime;
        public bool CheckParametersInRuntime
        {
            get => _checkParametersInRuntime;
            set => SetProperty(value, ref _checkParametersInRuntime);
        }

        private bool _checkFlowTriggersInRuntime;
        public bool CheckFlowTriggersInRuntime
        {
            get => _checkFlowTriggersInRuntime;
            set => SetProperty(value, ref _checkFlowTriggersInRuntime);
        }

        /// <summary>
        /// Rebuilt from the other properties on every read and left out of JSON, so serialized data
        /// carries only the parts it is made from.
        /// </summary>
        [JsonIgnore]
        public string ExecutableScript => GetExecutableScript();

        /// <summary>
        /// Builds a one-line script comment listing each parameter with its lower-cased type. For
        /// parameters a (String) and b (Number) the result is "-- &lt;localized label&gt;: a
        /// (string), b (number)" followed by a newline. TrimEnd removes the last ", ", and with no
        /// parameters the result is an empty string.
        /// </summary>
        public string GetParameterComment()
        {
            var comment = string.Empty;

            if (Parameters.Any())
            {
                comment = "-- " + ResourcesHelper.GetValue("FunctionScriptInfo_Parameters") + ":";
                foreach (var item in Parameters)
                {
                    comment += $" {item.ParameterName} ({item.ParameterType.ToString().ToLower()}),";
                }
                comment = comment.TrimEnd(new[] { ',', ' ' });
                comment += "\n";
            }

            return comment;
        }

        /// <summary>
        /// Sample literal matching the return type; None, or any type not listed, gives null.
        /// </summary>
        public string GetDefaultReturnValue()
        {
            return ReturnType switch
            {
                FunctionScriptParameterType.String => "'Hello World'",
                FunctionScriptParameterType.Boolean => "true",
                FunctionScriptParameterType.Number => "123",
                _ => null,
            };
        }

        /// <summary>
        /// True only when a return type is declared and the parameter collection reports no untyped
        /// parameters.
        /// </summary>
        public bool IsBuildingBlocksUsable()
        {
            return ReturnType != FunctionScriptParameterType.None && !Parameters.IsUntypedParametersUsed();
        }

        /// <summary>
        /// The base rules run first, then each parameter adds its own messages to the same
        /// collection.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            foreach (var parameter in Parameters)
            {
                parameter.Validate(messages);
            }
        }

        protected override object CloneOverride()
        {
            return new FunctionScriptInfo();
        }

        /// <summary>
        /// Parameters gets the result of the collection's own Clone rather than the same reference;
        /// every other setting is assigned directly.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<FunctionScriptInfo>(c =>
            {
                c.Description = Description;
                c.IsSharedFunction = IsSharedFunction;
                c.IsUserVisible = IsUserVisible;
                c.PreFunctionStatement = PreFunctionStatement;
                c.ReturnType = ReturnType;
                c.Parameters = Parameters.Clone() as FunctionScriptParameterInfoCollection;
                c.CheckParametersInRuntime = CheckParametersInRuntime;
                c.CheckFlowTriggersInRuntime = CheckFlowTriggersInRuntime;
            }));
        }

        /// <summary>
        /// Example: Name "Sum", parameters a and b, PreFunctionStatement "local x = 1" and Script
        /// "return a+b" give "local x = 1\nfunction Sum(a, b)\nreturn a+b\nend". A null Name gives
        /// "function (a, b)", and a null Script gives an empty body line.
        /// </summary>
        private string GetExecutableScript()
        {
            string functionHead = "function " + (Name ?? string.Empty);

            var parameterDef = "(";
            foreach (var parameter in Parameters)
            {
                // A separator goes before every parameter except the first, which is recognised by
                // parameterDef still being just "(".
                if (!string.IsNullOrEmpty(parameterDef) && !parameterDef.Equals("("))
                {
                    parameterDef += ", ";
                }
                parameterDef += parameter.ParameterName;
            }
            parameterDef += ")";

            var preStatement = string.Empty;
            if (!string.IsNullOrEmpty(PreFunctionStatement))
            {
                preStatement = PreFunctionStatement + "\n";
            }

            return $"{preStatement}" + $"{functionHead}{parameterDef}" + "\n" + $"{Script ?? string.Empty}" + "\n" + "end";
        }
    }
}
