/*
 * Builds a block that calls a named method on the Lua event object `e` with typed arguments,
 * optionally returning a value. The constructor splits data into a method name, a ';'-separated
 * list of "name:Type" parameters and a return type, then adds one value input for each String,
 * Number or Boolean parameter. GenerateCode walks the same parameter list in the same order as
 * UpdateInputs, so its `_pN` counter lands on the matching input names. A Void return produces a
 * statement line, and any other return type produces an expression.
 */
using System.Text;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_generic_method")]
    [BlockDescription("—", "String|Boolean|Number", "—", "<block type=\"pb_generic_method\" data=\"IsTitleRefreshed~title:String;~Boolean\"><value name=\"_p0\"><block type=\"text_2\"><field name=\"TEXT\">Station1</field></block></value></block>")]
    public class PBGenericMethodBlock : Block
    {
        private string _methodName;
        private string _retType;
        private string[] _params;

        public PBGenericMethodBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            var (methodName, methodParams, methodRetType) = DataHelper.SplitData<string, string, string>(data);

            _methodName = methodName;
            _retType = methodRetType;
            // Each entry is expected as "name:Type". For "title:String;" this yields
            // "title:String" and "", and the empty entry splits on ':' into one token, so both
            // UpdateInputs and GenerateCode skip it.
            _params = methodParams.Split(';');

            // The label depends only on whether the method returns Void; the return type itself is
            // shown in the non-Void label.
            if (_retType == "Void")
                AppendDummyInput()
                .AppendField(Loc("_General_Run_0_", methodName));
            else
                AppendDummyInput()
                .AppendField(Loc("PBGenericMethodBlock_Get_ValueOf_", _retType, methodName));

            UpdateInputs(_params);
            SetColour(Constants.BlocksHuePersonalFunctions);
            SetOutputToReturnType();
        }

        /// <summary>
        /// SetOutput is called only for the three primitive return types, so a return type such as
        /// "Table" leaves the block without a typed output connection.
        /// </summary>
        protected virtual void SetOutputToReturnType()
        {
            if (_retType != "Void")
            {
                if (_retType == "String" || _retType == "Number" || _retType == "Boolean")
                    SetOutput(true, _retType);
            }
        }

        protected virtual void UpdateInputs(string[] parameters)
        {
            // Existing `_p` inputs are removed first, so a repeated call rebuilds the inputs
            // instead of adding duplicates.
            RemoveInputWhereNameStartsWith("_p", true);

            // The counter advances only for supported types, so input names stay consecutive:
            // "a:String;b:Table;c:Number" gives `_p0` for a and `_p1` for c, and b gets no input.
            int varCount = 0;
            foreach (var parameter in parameters)
            {
                if (parameter.Split(':').Length == 2)
                {
                    var paramName = parameter.Split(':')[0];
                    var paramType = parameter.Split(':')[1];
                    switch (paramType)
                    {
                        case "Number":
                        case "String":
                        case "Boolean":
                            AppendValueInput($"_p{varCount++}")
                                .SetCheck(paramType)
                                .AppendField(paramName);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Produces "e.Method(args)" with one argument for each well-formed parameter, in declared
        /// order. Unsupported types become nil, and an unconnected input becomes the type's default
        /// literal ('' , 0 or false).
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            StringBuilder expressionBuilder = new StringBuilder();
            int varCount = 0;
            foreach (var parameter in _params)
            {
                if (parameter.Split(':').Length == 2)
                {
                    var paramName = parameter.Split(':')[0];
                    var paramType = parameter.Split(':')[1];
                    // A type that got no input passes nil, so later arguments keep their positions.
                    if (paramType != "Number" && paramType != "String" && paramType != "Boolean")
                    {
                        expressionBuilder.Append("nil, ");
                        continue;
                    }
                    // The `_p{varCount}` name matches UpdateInputs only because varCount is
                    // advanced exactly for the same three types there and here.
                    var value = Blockx.Lua.ValueToCode(this, $"_p{varCount}", Order.Unary);
                    if (value != null)
                        expressionBuilder.Append(value).Append(", ");
                    else
                    {
                        switch (paramType)
                        {
                            case "String":
                                expressionBuilder.Append("'', ");
                                break;
                            case "Number":
                                expressionBuilder.Append("0, ");
                                break;
                            case "Boolean":
                                expressionBuilder.Append("false, ");
                                break;

                        }
                    }
                    varCount++;
                }
            }
            // The builder ends in ", ", which Trim and TrimEnd(',') strip: "v, 0, " becomes "v,
            // 0", and with no arguments the result is "e.IsTitleRefreshed()".
            var code = $"e.{_methodName}({expressionBuilder.ToString().Trim().TrimEnd(',')})";
            // A Void call returns a newline-terminated statement string, while other calls return
            // a tuple with Order.None as a value expression.
            if(_retType == "Void")
                return (code+"\n");
            return (code, Order.None);
        }
    }
}
