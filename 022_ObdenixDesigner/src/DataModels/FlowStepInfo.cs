using Obdenix.Designer.Core;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents a flow step.
    /// </summary>
    public abstract class FlowStepInfo : InfoObject
    {
        /// <summary>
        /// Writes the configuration information as XML.
        /// </summary>
        /// <param name="writer">The <see cref="XmlTextWriter"/> to write to.</param>
        public abstract void ToXml(XmlTextWriter writer);

        #region Properties
        /// <summary>
        /// Gets the name of the flow step type.
        /// </summary>
        public string FlowStepTypeName { get { return GetType().Name; } }
        #endregion

        #region IHasDataSourceReferences
        /// <summary>
        /// Determines whether the specified data element name is used by this flow step.
        /// </summary>
        /// <param name="element">The data element to check.</param>
        /// <returns><see langword="true"/> if the element name is used; otherwise, <see langword="false"/>.</returns>
        public virtual bool IsDataElementUsed(DataElementInfo element)
        {
            // By default a step references no data element; subtypes override to report their own.
            return false;
        }

        /// <summary>
        /// Updates all references to a data source element.
        /// </summary>
        /// <param name="oldName">The old element name.</param>
        /// <param name="newName">The new element name.</param>
        public virtual void UpdateDataElementReferences(string oldName, string newName)
        {
        }
        #endregion

        #region IHasFunctionScriptReferences
        /// <summary>
        /// Determines whether the specified function script name is used by this flow step.
        /// </summary>
        /// <param name="function">The function script to check.</param>
        /// <returns><see langword="true"/> if the function script name is used; otherwise, <see langword="false"/>.</returns>
        public virtual bool IsFunctionScriptUsed(FunctionScriptInfo function)
        {
            // By default a step references no function script.
            return false;
        }

        /// <summary>
        /// Updates all references to a function script.
        /// </summary>
        /// <param name="oldName">The old function script name.</param>
        /// <param name="newName">The new function script name.</param>
        public virtual void UpdateFunctionScriptReferences(string oldName, string newName)
        {
        }
        #endregion
    }
}
