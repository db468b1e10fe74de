/*
 * Settings for a group of subscribed variables: an update interval, an optional script, a flag on
 * when to run the script, and the variable list. The constructor sets an interval of "10", the
 * flag to true and an empty list, then calls SetUnchanged so these defaults are not counted as
 * edits. Validation requires the interval to parse as an unsigned integer and passes the variables
 * on to their own checks. ToXml writes the group only when it has variables.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

internal class OpcUAListElementVariablesDataInfo : InfoObject
{
    private string _updateInterval;

    public string UpdateInterval
    {
        get => _updateInterval;
        // Null is stored as an empty string, which Validate then rejects.
        set => SetProperty(value ?? string.Empty, ref _updateInterval);
    }


    private string _script;

    public string Script
    {
        get => _script;
        set => SetProperty(value, ref _script);
    }

    private bool _runScriptOnlyWhenDataChanged;

    public bool RunScriptOnlyWhenDataChanged
    {
        get => _runScriptOnlyWhenDataChanged;
        set => SetProperty(value, ref _runScriptOnlyWhenDataChanged);
    }

    private OpcUAListElementVariablesInfoCollection _variables;

    public OpcUAListElementVariablesInfoCollection Variables
    {
        get => _variables;
        set => SetProperty(value, ref _variables, true);
    }

    public OpcUAListElementVariablesDataInfo()
    {
        UpdateInterval = "10";
        RunScriptOnlyWhenDataChanged = true;
        Variables = new OpcUAListElementVariablesInfoCollection();
        SetUnchanged();
    } // OpcUAListElementVariablesDataInfo


    protected override object CloneOverride()
    {
        return new OpcUAListElementVariablesDataInfo();
    } // CloneOverride


    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<OpcUAListElementVariablesDataInfo>(c =>
        {
            c.UpdateInterval = UpdateInterval;
            c.Script = Script;
            c.RunScriptOnlyWhenDataChanged = RunScriptOnlyWhenDataChanged;
            c.Variables = Variables.Clone() as OpcUAListElementVariablesInfoCollection;
        }));
    } // CloneProperties


    public override void Validate(ValidationResultCollection messages)
    {

        base.Validate(messages);
        // uint.TryParse accepts "10" or "0" but rejects "", "-5" and "1.5".
        if (!uint.TryParse(UpdateInterval, out _))
        {
            messages.AddError(ResourcesHelper.GetValue("OpcUAListElementVariablesDataInfo_ReloadIntervalIsNotValid_"));
        }
        Variables.Validate(messages);
    } // Validate


    public void ToXml(XmlTextWriter writer)
    {
        // With no variables nothing is written, even when a script is set.
        if (Variables.Count > 0)
        {
            writer.WriteStartElement("VariablesData");
            writer.WriteAttributeString("UpdateInterval", UpdateInterval);

            // The script attributes appear only with a non-blank script;
            // RunScriptOnlyWhenDataChanged is written as "True" or "False".
            if (Script.IsNullOrWhiteSpace() == false)
            {
                writer.WriteAttributeString("Script", Script);
                writer.WriteAttributeString("RunScriptOnlyWhenDataChanged", RunScriptOnlyWhenDataChanged.ToString());
            }
            Variables.ToXml(writer);
            writer.WriteEndElement();
        } // if
    } // ToXml
} // OPCUAListElementVariablesDataInfo
