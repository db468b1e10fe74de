using Obdenix.Designer.Core;
using System;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents a collection of flow steps (<see cref="FlowStepInfo"/>).
    /// </summary>
    public class FlowStepInfoCollection : InfoObjectCollection<FlowStepInfo>
    {
        #region ICloneable
        /// <inheritdoc/>
        protected override object CloneOverride()
        {
            // Each step is cloned, so the new collection shares no step instances with the source.
            FlowStepInfoCollection clone = new FlowStepInfoCollection();
            foreach (var flowStepInfo in this)
            {
                clone.Add(flowStepInfo.Clone() as FlowStepInfo);
            }

            return clone;
        }
        #endregion

        #region ValidatableObject
        /// <inheritdoc/>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }
        #endregion

        #region IHasDataSourceReferences
        /// <summary>
        /// Determines whether the specified data element is used in at least one flow step of this collection.
        /// </summary>
        /// <param name="element">The data element to check.</param>
        /// <returns><see langword="true"/> if the element name is used; otherwise, <see langword="false"/>.</returns>
        public virtual bool IsDataElementUsed(DataElementInfo element)
        {
            foreach (var s in this)
            {
                // Each step is set in the context before it is checked, so the step can find its
                // own place while it looks for references.
                ObjectContext.Set(s);
                if (s.IsDataElementUsed(element))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region IHasFunctionScriptReferences
        /// <summary>
        /// Determines whether the specified function script is used in at least one flow step of this collection.
        /// </summary>
        /// <param name="function">The function script to check.</param>
        /// <returns><see langword="true"/> if the function script name is used; otherwise, <see langword="false"/>.</returns>
        public virtual bool IsFunctionScriptUsed(FunctionScriptInfo function)
        {
            foreach (var s in this)
            {
                ObjectContext.Set(s);
                // Stops at the first step that uses the function.
                if (s.IsFunctionScriptUsed(function))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Writes the configuration information as XML.
        /// </summary>
        /// <param name="writer">The <see cref="XmlTextWriter"/> to write to.</param>
        public virtual void ToXml(XmlTextWriter writer)
        {
            // An empty collection writes no Steps element.
            if (Count == 0) return;

            writer.WriteStartElement("Steps");
            foreach (var step in this)
            {
                step.ToXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
