/*
 * Validates a script's Lua text in the designer. It builds a ScriptValidator from the package's
 * data, flows, screens, timers and executable function scripts, then picks the validation call
 * from the script's runtime type. For some types the choice also depends on extra context: the
 * data element, the event mock type or the snippet data kind. Event scripts may need a mock
 * object, found through attributes on the control and mock types and possibly created by a mock
 * handler; if any piece is missing, a warning is shown in the owner window and null is returned.
 * Function scripts get their parameters declared as Lua locals ahead of the script text.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks.Handlers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;

namespace Obdenix.Designer
{
    internal static class ScriptValidationHelper
    {
        /// <summary>
        /// Returns null only after showing a warning about a missing event control, mock type,
        /// handler or handler instance. Otherwise it returns the validator that ran, the mock
        /// instance from function-script validation (else null) and the CLR form of the function's
        /// declared return type (else null).
        /// </summary>
        internal static (ScriptValidator validator, object returnValue, Type returnType)? RunValidation(
            Window ownerWindow,
            ScriptInfo script, string scriptText,
            PackageInfo package, int currentScreenIndex,
            LuaSnippetsAdditionalDataTypes additionalDataType, object additionalData,
            Type mockType, InfoObject currentObject, ControlInfo eventControl,
            DataElementInfo dataElementInfo, DataElementInfoTypes? expectedScriptReturnType,
            Dictionary<string, object> functionParameterValues)
        {
            // Only UI packages get a current screen, so currentScreenIndex must be in range
            // for them; for other package types it is not read.
            ScreenInfo currentScreen = package.Type == PackageInfoTypes.UI ? package.Screens[currentScreenIndex] : null;
            var executableFunctions = package.FunctionScripts.GetExecutableScripts();
            var scriptInstance = new ScriptValidator(
                package.Type == PackageInfoTypes.UI, package.Data, package.Flows,
                currentScreen, package.Screens, package.Timers, executableFunctions);
            // message receives each validator's text through out parameters; expectedReturnValue
            // and mockInstance stay null unless the function-script branch runs.
            var message = (string)(null);
            var expectedReturnValue = (Type)null;
            var mockInstance = (object)null;

            // The type tests run in order, so a script matching an earlier test never reaches a
            // later one; the first match alone decides which validator method runs.
            if (script is ActivationScriptInfo)
            {
                scriptInstance.TryValidateActivationScript(scriptText, out message);
            }
            else if (script is GlobalEventScriptInfo geScript)
            {
                // Each known global event name gets its own context object, so for example a
                // script named CallEnded is validated with a GlobalEventSipCallEndedContext. Any
                // other name uses the overload that takes no context.
                switch (geScript.Name)
                {
                    case "KeyPressed":
                        scriptInstance.TryValidateGlobalEventScript(scriptText, new GlobalEventKeyPressedContext(), out message);
                        break;
                    case "KeyInput":
                        scriptInstance.TryValidateGlobalEventScript(scriptText, new GlobalEventKeyInputContext(), out message);
                        break;
                    case "ScreenClicked":
                        scriptInstance.TryValidateGlobalEventScript(scriptText, new GlobalEventScreenClickedContext(), out message);
                        break;
                    case "DataSourceUpdateFailed":
                        scriptInstance.TryValidateGlobalEventScript(scriptText, new GlobalEventDataSourceUpdateFailedContext(), out message);
                        break;
                    case "CallIncoming":
                        scriptInstance.TryValidateGlobalEventScript(scriptText, new GlobalEventSipCallIncomingContext(), out message);
                        break;
                    case "CallStarted":
                        scriptInstance.TryValidateGlobalEventScript(scriptText, new GlobalEventSipCallStartedContext(), out message);
                        break;
                    case "CallEnded":
                        scriptInstance.TryValidateGlobalEventScript(scriptText, new GlobalEventSipCallEndedContext(), out message);
                        break;
                    case "VoIPSignalReceived":
                        scriptInstance.TryValidateGlobalEventScript(scriptText, new GlobalEventSipCallDtmfSignalReceivedContext(), out message);
                        break;
                    default:
                        scriptInstance.TryValidateGlobalEventScript(scriptText, out message);
                        break;
                }
            }
            else if (script is EventScriptInfo evScript)
            {
                // With no mock type, the event is validated as a data refresh script, and the kind
                // of dataElementInfo picks the context. If it matches none of the list kinds
                // below, including an MQTT list whose message type is not Advanced, the script is
                // validated as an activation script.
                if (mockType == null)
                {
                    if (dataElementInfo is EdgeListElementInfo ele)
                    {
                        // Only the Edge1 edge type uses the Edge1 context; every other edge type
                        // gets the ADC context.
                        if (ele.EdgeType == ObdenixEdgeType.Edge1)
                            scriptInstance.TryValidateEdgeRefreshedScript(scriptText, new RefreshedEdge1ListElementInfoContext(), out message);
                        else
                            scriptInstance.TryValidateEdgeRefreshedScript(scriptText, new RefreshedEdgeAdcListElementInfoContext(), out message);
                    }
                    else if (dataElementInfo is MqttListElementInfo lei && lei.MessageType == MqttMessageType.Advanced)
                        scriptInstance.TryValidateMqttRefreshedScript(scriptText, new RefreshedMqttListElementInfoContext(), out message);
                    else if (dataElementInfo is OpcUaListElementInfo opcI)
                    {
                        // Simple (last message) lists use the simple OPC UA context; every other message type
                        // uses the full one.
                        if (opcI.MessageType is OpcUaMessageType.Simple)
                            scriptInstance.TryValidateOpcUaRefreshedScript(scriptText, new RefreshedSimpleOpcUaListElementInfoContext(), out message);
                        else
                            scriptInstance.TryValidateOpcUaRefreshedScript(scriptText, new RefreshedOpcUaListElementInfoContext(), out message);
                    }
                    else
                        scriptInstance.TryValidateActivationScript(scriptText, out message);
                }
                else
                {
                    // The event's own control wins; when eventControl is null, the currently
                    // edited object is used if it is a ControlInfo.
                    var control = eventControl != null && eventControl is ControlInfo eventCtrl
                        ? eventCtrl
                        : currentObject as ControlInfo;

                    if (control == null)
                    {
                        MessageBoxHelper.ShowWarning(ownerWindow,
                            ResourcesHelper.GetValue("EditScriptDataUserControl_NoControlModelInstanceDefinedForEvent_0_", evScript.Name));
                        return null;
                    }

                    // Read from AssociatedMockAttribute on the control's runtime type, with
                    // inherit set to true so an attribute on a base class also counts; if there
                    // are several, the first one is used.
                    var controlMockType = control.GetType().GetCustomAttributes(typeof(AssociatedMockAttribute), true).Cast<AssociatedMockAttribute>().FirstOrDefault()?.MockType;

                    if (controlMockType == null)
                    {
                        MessageBoxHelper.ShowWarning(ownerWindow,
                            ResourcesHelper.GetValue("EditScriptDataUserControl_NoControlMockTypeDefinedForEvent_0_", evScript.Name));
                        return null;
                    }

                    // A MockHandlerAttribute on the event's mock type decides how the mock is
                    // supplied: without one, mockType itself goes to the validator; with one, a
                    // handler is built to provide an instance.
                    var handlerType = mockType
                        .GetCustomAttributes(typeof(MockHandlerAttribute), true)
                        .Cast<MockHandlerAttribute>()
                        .FirstOrDefault()?.HandlerType;

                    if (handlerType == null)
                    {
                        scriptInstance.TryValidateEventScript(scriptText, controlMockType, mockType, out message);
                    }
                    else
                    {
                        // The handler type is created through its parameterless constructor. The
                        // as-cast gives null when the object is not a MockHandler, which leads to
                        // the warning below.
                        var handler = Activator.CreateInstance(handlerType) as MockHandler;
                        if (handler == null)
                        {
                            MessageBoxHelper.ShowWarning(ownerWindow,
                                ResourcesHelper.GetValue("EditScriptDataUserControl_NoMockHandlerInstanceAvailableForEvent_0_", evScript.Name));
                            return null;
                        }

                        // If the handler cannot create instances, this stays null and validation
                        // still runs with a null mock instance; only a failed TryCreateInstance
                        // stops with a warning.
                        var handlerMockInstance = (object)null;
                        if (handler.CanCreateInstance)
                        {
                            if (!handler.TryCreateInstance(package, control, out handlerMockInstance))
                            {
                                MessageBoxHelper.ShowWarning(ownerWindow,
                                    ResourcesHelper.GetValue("EditScriptDataUserControl_NoMockInstanceCreatedForEvent_0_", evScript.Name));
                                return null;
                            }
                        }

                        scriptInstance.TryValidateEventScript(scriptText, controlMockType, handlerMockInstance, out message);
                    }
                }
            }
            else if (script is TimerScriptInfo)
            {
                scriptInstance.TryValidateTimerScript(scriptText, out message);
            }
            else if (script is FileScriptInfo)
            {
                scriptInstance.TryValidateTimerScript(scriptText, out message);
            }
            else if (script is SimpleScriptInfo)
            {
                // For simple scripts, the snippet data kind picks the message-handler validation;
                // kinds not listed here use the plain TryValidate.
                if (additionalDataType == LuaSnippetsAdditionalDataTypes.AzureIotHubMessage)
                {
                    scriptInstance.TryValidateAzureIoTHubMessageHandlerScript(scriptText, out message);
                }
                else if (additionalDataType == LuaSnippetsAdditionalDataTypes.AzureIotHubDirect)
                {
                    scriptInstance.TryValidateAzureIoTHubDirectMethodHandlerScript(scriptText, out message);
                }
                else if (additionalDataType == LuaSnippetsAdditionalDataTypes.Mail)
                {
                    scriptInstance.TryValidateMailMessageHandlerScript(scriptText, out message);
                }
                else if (additionalDataType == LuaSnippetsAdditionalDataTypes.OpcUa)
                {
                    scriptInstance.TryValidateOpcUAMessageHandlerScript(scriptText, out message);
                }
                else if (additionalDataType == LuaSnippetsAdditionalDataTypes.Dataflow)
                {
                    // Dataflow validation runs only when the additional data is this exact tuple
                    // type with non-null user data; otherwise no validation method is called here.
                    if (additionalData is Tuple<ObjectElementUserData, DataElementInfoTypes, QueryListElementInfo> ueDataTuple && ueDataTuple.Item1 != null)
                    {
                        var ueData = ueDataTuple.Item1;
                        var queryListElementInfo = ueDataTuple.Item3;

                        // Validation uses a fixed apply interval of 1.0 here, not a configured
                        // one.
                        var dummyApplyInterval = 1.0d;
                        // The tuple's third item is dereferenced without a check, so it must be
                        // non-null on this path.
                        var parameters = queryListElementInfo.Parameters.GetFinalValues(null, true);

                        // An explicit expectedScriptReturnType takes precedence; the tuple's data
                        // element type is used only when it has no value.
                        scriptInstance.TryValidateDataflowAppliedStepScript(scriptText,
                            ueData, dummyApplyInterval, parameters, expectedScriptReturnType.HasValue ? expectedScriptReturnType.Value : ueDataTuple.Item2,
                            out message);
                    }
                }
                else
                {
                    scriptInstance.TryValidate(scriptText, out message);
                }
            }
            else if (script is FunctionScriptInfo functionScript)
            {
                // All parameters become Lua local declarations on one line. For example, a String
                // parameter msg with value it's yields local msg = 'it\'s'; and a Number parameter
                // n with value 2.5 yields local n = 2.5;
                var parameterBuilder = new StringBuilder();

                // When functionParameterValues is null, no locals are declared, not even defaults,
                // and the prefix is only the line break added below.
                if (functionParameterValues != null)
                {
                    foreach (var parameter in functionScript.Parameters)
                    {
                        var takeDefaultValue = false;

                        // A supplied value of the wrong CLR type, such as an int for a Number
                        // parameter, falls back to the type's default. A null value maps to nil
                        // for String, but to 0 and false for Number and Boolean.
                        if (functionParameterValues.TryGetValue(parameter.ParameterName, out var value))
                        {
                            // Note: Null is okay.
                            if (parameter.ParameterType == FunctionScriptParameterType.String)
                            {
                                if (value is string || value == null)
                                {
                                    if (value == null)
                                        parameterBuilder.Append($"local {parameter.ParameterName} = nil; ");
                                    else
                                    {
                                        var valueString = (string)value;
                                        // Escapes the value for a single-quoted Lua string literal.
                                        valueString = valueString.Replace(@"\", @"\\").Replace("'", @"\'").Replace("\r", @"\r").Replace("\n", @"\n");
                                        parameterBuilder.Append($"local {parameter.ParameterName} = '{valueString}'; ");
                                    }
                                }
                                else
                                    takeDefaultValue = true;
                            }
                            else if (parameter.ParameterType == FunctionScriptParameterType.Number)
                            {
                                // Only a boxed double is accepted. The invariant culture keeps a
                                // dot as the decimal separator, so 1.5 is written as 1.5 and not
                                // 1,5 under a comma-decimal culture.
                                if (value is double || value == null)
                                {
                                    if (value == null)
                                        parameterBuilder.Append($"local {parameter.ParameterName} = 0; ");
                                    else
                                        parameterBuilder.Append($"local {parameter.ParameterName} = {((double)value).ToString(CultureInfo.InvariantCulture)}; ");
                                }
                                else
                                    takeDefaultValue = true;
                            }
                            else if (parameter.ParameterType == FunctionScriptParameterType.Boolean)
                            {
                                // bool.ToString() gives True or False, which is lower-cased to the
                                // Lua keywords true and false.
                                if (value is bool || value == null)
                                {
                                    if (value == null)
                                        parameterBuilder.Append($"local {parameter.ParameterName} = false; ");
                                    else
                                        parameterBuilder.Append($"local {parameter.ParameterName} = {value.ToString().ToLowerInvariant()}; ");
                                }
                                else
                                    takeDefaultValue = true;
                            }
                            // Note: Unknown types are ignored.
                        }
                        else
                            takeDefaultValue = true;

                        // If there is no parameter value or an invalid one, we initialize the variable with a default value.
                        // This allows us to validate the script without Lua runtime exceptions.
                        if (takeDefaultValue)
                        {
                            if (parameter.ParameterType == FunctionScriptParameterType.String)
                                parameterBuilder.Append($"local {parameter.ParameterName} = ''; ");
                            else if (parameter.ParameterType == FunctionScriptParameterType.Number)
                                parameterBuilder.Append($"local {parameter.ParameterName} = 0; ");
                            else if (parameter.ParameterType == FunctionScriptParameterType.Boolean)
                                parameterBuilder.Append($"local {parameter.ParameterName} = false; ");
                        }
                    }
                }

                parameterBuilder.AppendLine();
                expectedReturnValue = functionScript.ReturnType.ToClrType();
                scriptInstance.SetLineNumberAdjustment(2, 1);
                // Validation runs over the declaration prefix plus the script text, and can hand
                // back a mock instance through its out parameter.
                scriptInstance.TryValidateFunctionScript(parameterBuilder.ToString() + scriptText, functionScript, out message, out mockInstance);
            }

            return (scriptInstance, mockInstance, expectedReturnValue);
        }
    }
}
