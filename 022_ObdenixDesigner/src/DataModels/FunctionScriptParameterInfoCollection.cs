using Obdenix.Common;
using Obdenix.Designer.Helpers;
using System.Linq;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Stores all function script parameter definitions.
    /// </summary>
    public class FunctionScriptParameterInfoCollection : InfoObjectCollection<FunctionScriptParameterInfo>
    {
        #region Public properties

        /// <summary>
        /// Looks a parameter up by ParameterName through GetByStringSelector.
        /// </summary>
        public FunctionScriptParameterInfo this[string name]
        {
            get => this.GetByStringSelector(name, (f) => f.ParameterName);
        }
        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Adds the specified function script parameter info.
        /// </summary>
        /// <param name="addItem">Function script parameter info to be added.</param>
        public void Add(FunctionScriptParameterInfo addItem)
        {
            bool validName = FunctionScriptHelper.ValidateFunctionOrParameterName(addItem.ParameterName, out string cleanedName);
            // Duplicates are detected by comparing the cleaned name with the stored names,
            // case-sensitively.
            bool alreadyInList = this.Any(p => p.ParameterName.Equals(cleanedName));
            // Items with an invalid, empty or duplicate name are dropped silently; the caller gets
            // no signal that nothing was added.
            if (string.IsNullOrEmpty(cleanedName) == false && validName && alreadyInList == false)
            {
                base.Add(addItem);
            }
        }
        /// <summary>
        /// The same name rules are applied here, so inserts that bypass Add are filtered as well.
        /// </summary>
        protected override void InsertItem(int index, FunctionScriptParameterInfo item)
        {
            bool validName = FunctionScriptHelper.ValidateFunctionOrParameterName(item.ParameterName, out string cleanedName);
            bool alreadyInList = this.Any(p => p.ParameterName.Equals(cleanedName));
            if (string.IsNullOrEmpty(cleanedName) == false && validName && alreadyInList == false)
            {
                base.InsertItem(index, item);
            }
        }

        /// <summary>
        /// Checks if one of the parameters used is untyped.
        /// </summary>
        /// <returns>Returns true, if one untyped parameter is used. Otherwise false.</returns>
        public bool IsUntypedParametersUsed()
        {
            foreach (var parameter in this)
            {
                // Returns on the first untyped parameter; an empty collection yields false.
                if (parameter.ParameterType == FunctionScriptParameterType.Undefined)
                    return true;
            }

            return false;
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Clones the overrided inherited properties.
        /// </summary>
        protected override object CloneOverride()
        {
            var clone = new FunctionScriptParameterInfoCollection();
            foreach (var item in this)
            {
                // Each clone goes through Add, so an item whose name fails validation is left out
                // of the cloned collection.
                clone.Add((FunctionScriptParameterInfo)item.Clone());
            }
            return clone;
        }
        #endregion Private methods
    }
}
