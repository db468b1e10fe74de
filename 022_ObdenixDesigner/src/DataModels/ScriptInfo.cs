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
