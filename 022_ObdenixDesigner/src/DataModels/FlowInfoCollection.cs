using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents a collection of flows (<see cref="FlowInfo"/>).
    /// </summary>
    public class FlowInfoCollection : InfoObjectCollection<FlowInfo>
    {
        #region Properties
        /// <summary>
        /// Gets a <see cref="FlowInfo"/> from the collection by its identifier.
        /// </summary>
        /// <param name="id">The identifier to search for.</param>
        /// <returns>The matching <see cref="FlowInfo"/> or <see langword="null"/>.</returns>
        public FlowInfo this[Guid id]
        {
            get
            {
                return this.FirstOrDefault(flow => flow.ID == id);
            }
        }
        /// <summary>
        /// Gets a <see cref="FlowInfo"/> from the collection by its name (case-insensitive).
        /// </summary>
        /// <param name="name">The name to search for.</param>
        /// <returns>The matching <see cref="FlowInfo"/> or <see langword="null"/>.</returns>
        public FlowInfo this[string name]
        {
            get
            {
                // The final true argument gives the case-insensitive match stated in the summary.
                return GetByStringSelector(name, flow => flow.Name, true);
            }
        }
        #endregion

        #region ICloneable
        /// <inheritdoc/>
        protected override object CloneOverride()
        {
            FlowInfoCollection clone = new FlowInfoCollection();
            foreach (var flowInfo in this)
            {
                clone.Add(flowInfo.Clone() as FlowInfo);
            }

            return clone;
        }
        #endregion

        #region IValidatableObject
        /// <inheritdoc/>
        public override void Validate(ValidationResultCollection messages)
        {
            ObjectContext.Set(this);
            if (Count > 0)
            {
                // Warns only when there is at least one flow and none of them is enabled; an empty
                // collection gives no warning.
                if (this.All(s => !s.IsEnabled))
                {
                    messages.AddWarning(ResourcesHelper.GetValue("FlowInfoCollection_AllFlowsAreDisabled"));
                }
            }
            base.Validate(messages);

            // Data packages must contain at least one flow and, across all flows, at least one
            // step.
            var parent = ObjectContext.Get<PackageInfo>();
            if (parent != null && parent.Type == PackageInfoTypes.Data)
            {
                if (Count == 0)
                {
                    messages.AddError(ResourcesHelper.GetValue("FlowInfoCollection_NoFlowsDefined"));
                }
                else
                {
                    var stepsCount = 0;
                    foreach (var flow in this)
                    {
                        // Null step collections are tolerated and count as zero steps.
                        if (flow.Steps != null && flow.Steps.Count > 0)
                        {
                            stepsCount += flow.Steps.Count;
                        }
                    }
                    if (stepsCount == 0)
                    {
                        messages.AddError(ResourcesHelper.GetValue("FlowInfoCollection_NoStepsInFlowsDefined"));
                    }
                }
            }

            // Warn if there is a relation from a red to a green list and back
            // in the same flow. This might cause a deadlock situation. This is not
            // fatal, so we signal to the user via a warning message.
            var redListIds = new List<string>();
            var greenListIds = new List<string>();
            // Collects lists that trigger any flow and lists reloaded by any flow; a name in both
            // sets may deadlock, even across different flows, so it is only warned.
            foreach (var flow in this)
            {
                foreach (var t in flow.Triggers.OfType<ListFlowTriggerInfo>())
                {
                    if (!redListIds.Contains(t.Name))
                        redListIds.Add(t.Name);
                }

                if (flow.Steps == null) continue;
                foreach (var s in flow.Steps.OfType<LoadListFlowStepInfo>())
                {
                    if (!greenListIds.Contains(s.Name))
                        greenListIds.Add(s.Name);
                }
            }
            foreach (var redList in redListIds)
            {
                // Each list name is warned once, because both sets hold unique names.
                if (greenListIds.Contains(redList))
                {
                    messages.AddWarning(ResourcesHelper.GetValue("FlowInfoCollection_CircularReference_0_", redList));
                }
            }
        }
        #endregion

        #region IHasDataSourceReferences
        /// <summary>
        /// Determines whether the specified data element is used in at least one flow of this collection.
        /// </summary>
        /// <param name="element">The data element to check.</param>
        /// <returns><see langword="true"/> if the element name is used; otherwise, <see langword="false"/>.</returns>
        public virtual bool IsDataElementUsed(DataElementInfo element)
        {
            // A null element is not used anywhere and returns false without opening a scope.
            if (element != null)
            {
                // The scope undoes the context changes made during the search, even on the early
                // return.
                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set(this);
                    foreach (var f in this)
                    {
                        if (f.IsDataElementUsed(element))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Updates all references to a data source element to another name in all flows of this collection.
        /// </summary>
        /// <param name="oldName">The old element name.</param>
        /// <param name="newName">The new element name.</param>
        public virtual void UpdateDataElementReferences(string oldName, string newName)
        {
            // Every flow is visited; renaming does not stop at the first match.
            using (ObjectContext.BeginScope(true))
            {
                ObjectContext.Set(this);
                foreach (var f in this)
                {
                    f.UpdateDataElementReferences(oldName, newName);
                }
            }
        }
        #endregion

        #region IHasFunctionScriptReferences
        /// <summary>
        /// Determines whether the specified function script is used in at least one flow of this collection.
        /// </summary>
        /// <param name="function">The function script to check.</param>
        /// <returns><see langword="true"/> if the function script name is used; otherwise, <see langword="false"/>.</returns>
        public virtual bool IsFunctionScriptUsed(FunctionScriptInfo function)
        {
            if (function != null)
            {
                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set(this);
                    foreach (var f in this)
                    {
                        if (f.IsFunctionScriptUsed(function))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Updates all references to a function script to another name in all flows of this collection.
        /// </summary>
        /// <param name="oldName">The old function script name.</param>
        /// <param name="newName">The new function script name.</param>
        public virtual void UpdateFunctionScriptReferences(string oldName, string newName)
        {
            using (ObjectContext.BeginScope(true))
            {
                ObjectContext.Set(this);
                foreach (var f in this)
                {
                    f.UpdateFunctionScriptReferences(oldName, newName);
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes the configuration information as XML.
        /// </summary>
        /// <param name="writer">The <see cref="XmlTextWriter"/> to write to.</param>
        public void ToXml(XmlTextWriter writer)
        {
            // An empty collection writes no Flows element at all, not even an empty one.
            if (Count == 0) return;

            writer.WriteStartElement("Flows");
            foreach (var flow in this)
            {
                flow.ToXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
