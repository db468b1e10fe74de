/*
 * Describes a list source driven by a Lua script. It adds the script text to its reloadable base,
 * copies it on clone, rejects a blank script during validation and writes it as an attribute of
 * the start element.
 */
using MoonSharp.Interpreter;
using Obdenix.Designer.Core;
using System.Xml;

namespace Obdenix.Designer.DataModels;

[DisplayIcon("pb_datasource_luascript")]
internal class LuaScriptListElementInfo : ReloadableListElementInfo
{
    private string _script;

    public string Script
    {
        get => _script;
        // A null assignment is stored as an empty string, but the field itself starts null until
        // Script is first set.
        set => SetProperty(value ?? string.Empty, ref _script, nameof(Script));
    }

    public LuaScriptListElementInfo() : this(null)
    {
    }

    public LuaScriptListElementInfo(string name) : base(name)
    {
    }

    protected override object CloneOverride()
    {
        return new LuaScriptListElementInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<LuaScriptListElementInfo>(c =>
        {
            c.Script = Script;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        if (Script.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("LuaScriptListElementInfo_ScriptMustBeDefinedForLuaScriptList_"));
        }
    }

    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
    {
        base.WriteXmlAttributesForStartElement(writer);

        // The script is written even when blank; validation, not the writer, catches that case.
        writer.WriteAttributeString("Script", Script);
    }
}
