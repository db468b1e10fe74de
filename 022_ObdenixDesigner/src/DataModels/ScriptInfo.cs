using System;
using System.Diagnostics;
using Obdenix.Common;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Stores all relevant information about a script.
    /// </summary>
    [DebuggerDisplay("{Name,nq}")]
    public abstract class ScriptInfo : InfoObject
    {
        #region Private variables
        private string _name;
        private string _script;
        private string _path;
        private PackageExplorerItemInfo _packageExplorerItemInfo;
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the name. 
        /// </summary>
        public string Name
        {
            get => this._name;
            set
            {
                this.SetProperty(value, ref this._name, nameof(this.Name));
                // SetProperty already receives the property name; this raises PropertyChanged a
                // second time.
                this.RaisePropertyChanged(nameof(this.Name));
            }
        }

        /// <summary>
        /// Gets or sets the script. 
        /// </summary>
        public string Script
        {
            get => this._script;
            set
            {
                this.SetProperty(value, ref this._script, nameof(this.Script));
                this.RaisePropertyChanged(nameof(this.Script));
            }
        }

        /// <summary>
        /// Gets or sets blocks serialized 
        /// </summary>
        public string Blocks { get; set; }

        /// <summary>
        /// Gets or sets the path to the script. (For example to a HTML page.) Optional.
        /// </summary>
        public string Path
        {
            get => this._path;
            set
            {
                this.SetProperty(value, ref this._path, nameof(this.Path));
                this.RaisePropertyChanged(nameof(this.Path));
            }
        }

        /// <summary>
        /// Gets or sets the package explorer item info.
        /// </summary>
        public PackageExplorerItemInfo PackageExplorerItemInfo
        {
            get => this._packageExplorerItemInfo;
            set => this.SetProperty(value, ref this._packageExplorerItemInfo, nameof(this.PackageExplorerItemInfo));
        }
        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance of the <see cref="E:ScriptInfo"/> class.
        /// </summary>
        public ScriptInfo()
        {
            // Every script starts with its own package explorer item, so the property is never
            // null after construction.
            this.PackageExplorerItemInfo = new PackageExplorerItemInfo();
        }
        #endregion

        #region Blocks

        /// <summary>
        /// Tells whether the script was made in the blocks editor, that is, has a blocks definition.
        /// </summary>
        public bool ContainsBlocksDefinition() => !string.IsNullOrEmpty(this.Blocks);

        /// <summary>
        /// Gets the blocks definition: the blocks workspace's XML, Base64-encoded UTF-8.
        /// </summary>
        public string ReadBlocksDefinition() => this.Blocks;

        /// <summary>
        /// Stores an edited blocks definition given as plain XML; the script itself is unchanged.
        /// </summary>
        public void SaveBlocksDefinition(string xml)
        {
            this.Blocks = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml ?? string.Empty));
            this.RaisePropertyChanged(nameof(this.Blocks));
        }

        /// <summary>
        /// Stores the blocks editor's workspace (Base64-encoded XML) and the script generated from it.
        /// </summary>
        public void SaveBlocksDefinition(string xmlBase64, string script)
        {
            this.Blocks = xmlBase64;
            this.Script = script;
        }

        /// <summary>
        /// Turns a blocks script into a plain script with the given text.
        /// </summary>
        public void ClearBlocksDefinition(string script)
        {
            this.Blocks = null;
            this.Script = script;
        }

        /// <summary>
        /// Tells whether the script may be edited in the blocks editor: every script but a script
        /// file, whose text lives in the package's resources and has no blocks definition.
        /// </summary>
        internal virtual bool AllowBlocks(Obdenix.Designer.Scripting.LuaSnippetsAdditionalDataTypes additionalDataType) => this is not FileScriptInfo;

        /// <summary>
        /// Tells whether the editor shows the script in the blocks editor: a script that allows
        /// blocks and was made with them, or an empty one while the user starts with blocks.
        /// </summary>
        internal bool CanUseBlocks(Obdenix.Designer.Scripting.LuaSnippetsAdditionalDataTypes additionalDataType)
        {
            return AllowBlocks(additionalDataType)
                   && (ContainsBlocksDefinition() || (string.IsNullOrWhiteSpace(this.Script) && Obdenix.Designer.Helpers.SettingsHelper.ReadStartWithBlockMode()));
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clones all properties of the current instance.
        /// </summary>
        /// <param name="clone">The clone, where all properties do have to be copied to.</param>
        protected override object CloneProperties(object clone)
        {
            // Path is not copied here, so a clone starts without a path.
            return base.CloneProperties(clone.As<ScriptInfo>(c =>
            {
                c.Name = this.Name;
                c.Script = this.Script;
                c.Blocks = this.Blocks;
                // The package explorer item is cloned so the copy and source do not share it.
                c.PackageExplorerItemInfo = this.PackageExplorerItemInfo?.Clone() as PackageExplorerItemInfo;
            }));
        }
        #endregion
    }
}
