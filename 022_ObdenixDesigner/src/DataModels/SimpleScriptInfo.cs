namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Stores any script without any special events (like timers).
    /// </summary>
    class SimpleScriptInfo : ScriptInfo
    {
        /// <summary>
        /// Creates a new instance of <see cref="E:SimpleScriptInfo"/> with a given script.
        /// </summary>
        public SimpleScriptInfo(string script)
        {
            // Only Script is set; the base constructor still creates the package explorer item.
            this.Script = script;
        }
        /// <summary>
        /// Createes a new instance of hte <see cref="SimpleScriptInfo"/>-class.
        /// </summary>
        public SimpleScriptInfo()
        {
        }

        #region ICloneable Members
        /// <summary>
        /// Clones the overrided inherited properties.
        /// </summary>
        protected override object CloneOverride()
        {
            // Returns an empty instance; ScriptInfo.CloneProperties copies the values afterwards.
            return new SimpleScriptInfo();
        }
        #endregion
    }
}
