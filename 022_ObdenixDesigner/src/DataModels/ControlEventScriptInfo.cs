/*
 * An event script for controls; cloning starts from a blank instance of this type.
 */
namespace Obdenix.Designer.DataModels
{
    public class ControlEventScriptInfo : EventScriptInfo
    {
        protected override object CloneOverride()
        {
            return new ControlEventScriptInfo();
        }
    }
}
