/*
 * A script model whose name is fixed to "Activation"; a plain string converts implicitly into one
 * holding that string as Script, and its clone hook starts from a blank instance.
 */
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    public class ActivationScriptInfo : ScriptInfo
    {
        public ActivationScriptInfo() : base()
        {
            Name = "Activation";
        }

        protected override object CloneOverride()
        {
            return new ActivationScriptInfo();
        }

        /// <summary>
        /// Lets a string be used wherever an ActivationScriptInfo is expected; the string becomes
        /// Script and Name stays "Activation".
        /// </summary>
        public static implicit operator ActivationScriptInfo(string val)
        {
            return new ActivationScriptInfo()
            {
                Script = val,
                Name =  "Activation"
            };
        }
        
    }
}
