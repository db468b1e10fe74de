/*
 * Internal script model with a settable file Path; cloning starts from a blank instance.
 */
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    internal class FileScriptInfo : ScriptInfo
    {
        public string Path {get; set; }

        protected override object CloneOverride()
        {
            return new FileScriptInfo();
        }
    }
}
