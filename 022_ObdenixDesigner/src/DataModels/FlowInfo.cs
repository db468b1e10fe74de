using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents a flow.
    /// </summary>
    /// <remarks>
    /// A flow is triggered by a flow trigger and consists of one or more steps
    /// that are going to be executed one after another.
    /// </remarks>
    [DebuggerDisplay("{" + nameof(Name) + "}")]
    public class FlowInfo : InfoObject
    {
        #region Properties
        private Guid _id;
        private string _name;
        private bool _isEnabled;
        private string _failureFunctionName;
        private FlowTriggerInfoCollection _triggers;
        private FlowStepInfoCollection _steps;
        private PackageExplorerItemInfo _packageExplorerItemInfo;

        /// <summary>
        /// Gets or sets the flow's identifier.
        /// </summary>
        public Guid ID
        {
            get => _id;
            set => SetProperty(value, ref _id, nameof(ID));
        }

        /// <summary>
        /// Gets or sets the flow's name.
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        /// <summary>
        /// Gets or sets a Boolean indicating whether the flow is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(value, ref _isEnabled, nameof(IsEnabled));
        }

        /// <summary>
        /// Gets or sets a function script that
        /// is executed if a flow step fails with an exception.
        /// </summary>
        public string FailureFunctionName
        {
            get => _failureFunctionName;
            set => SetProperty(value, ref _failureFunctionName, nameof(FailureFunctionName));
        }

        /// <summary>
        /// Gets a collection of triggers that cause this flow to start is executed.
        /// </summary>
        public FlowTriggerInfoCollection Triggers
        {
            get => _triggers;
            // raiseEventForHasChanges keeps change notifications hooked up when the collection instance is
            // replaced, for example by cloning.
            set => SetProperty(value, ref _triggers, nameof(Triggers), raiseEventForHasChanges: true);
        }

        /// <summary>
        /// Gets a collection of steps that are going to be executed as part of this flow.
        /// </summary>
        public FlowStepInfoCollection Steps
        {
            get => _steps;
            set => SetProperty(value, ref _steps, nameof(Steps), raiseEventForHasChanges: true);
        }

        /// <summary>
        /// Gets or sets package relevant data for this flow.
        /// </summary>
        public PackageExplorerItemInfo PackageExplorerItemInfo
        {
            get => _packageExplorerItemInfo;
            set => SetProperty(value, ref _packageExplorerItemInfo, nameof(PackageExplorerItemInfo));
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of <see cref="FlowInfo"/>.
        /// </summary>
        public FlowInfo()
        {
            // Each new flow gets a fresh identifier; CloneProperties overwrites it so a clone
            // keeps the source ID.
            ID = Guid.NewGuid();
            IsEnabled = true;
            Triggers = new FlowTriggerInfoCollection();
            Steps = new FlowStepInfoCollection();
            PackageExplorerItemInfo = new PackageExplorerItemInfo();

            // Marks the constructor defaults as unchanged, so a new flow does not count as
            // modified.
            SetUnchanged();
        }

        #region ICloneable
        /// <inheritdoc/>
        protected override object CloneOverride()
        {
            return new FlowInfo();
        }

        /// <inheritdoc/>
        protected override object CloneProperties(object clone)
        {
            // PackageExplorerItemInfo is not copied; the clone keeps the fresh instance from its
            // constructor.
            return base.CloneProperties(clone.As<FlowInfo>(c =>
            {
                c.ID = ID;
                c.Name = Name;
                c.IsEnabled = IsEnabled;
                c.FailureFunctionName = FailureFunctionName;
                // Triggers and steps are cloned deeply, so editing the clone does not touch the
                // source's collections.
                c.Triggers = Triggers.Clone() as FlowTriggerInfoCollection;
                c.Steps = Steps.Clone() as FlowStepInfoCollection;
            }));
        }
        #endregion

        #region ValidatableObject
        /// <inheritdoc/>
        public override void Validate(ValidationResultCollection messages)
        {
            // Registers this flow in the shared context, so nested validation and message lookups
            // can find it.
            ObjectContext.Set(this);

            if (string.IsNullOrWhiteSpace(Name))
            {
                // The index falls back to -1 when no collection position is known; the message
                // then shows 1-based positions, so index 0 appears as flow 1.
                var index = ObjectContext.Get(ObjectContextID.IndexInCollection, -1);
                messages.AddError(index < 0
                    ? ResourcesHelper.GetValue("FlowInfo_NameMustBeDefined")
                    : ResourcesHelper.GetValue("FlowInfo_NameMustBeDefined_0_", index + 1));
            }
            else
            {
                #region Validate Triggers
                // Cross-trigger checks run only when each trigger is valid on its own, so broken
                // triggers do not also produce follow-up errors.
                if (Triggers.Count > 0)
                {
                    ValidationResultCollection triggersMessages = new ValidationResultCollection();
                    foreach (var t in Triggers)
                    {
                        t.Validate(triggersMessages);
                    }
                    if (triggersMessages.Count > 0)
                    {
                        messages.AddRange(triggersMessages);
                    }
                    else
                    {
                        #region Check for duplicated ListFlowTriggers referencing the same list
                        if (Triggers.OfType<ListFlowTriggerInfo>().Count() > 1)
                        {
                            // Value false means the name was seen once; true means the duplicate
                            // error was already added, so three triggers for one list give one
                            // error.
                            var listTriggerReferences = new Dictionary<string, bool>(); // the bool value indicates whether the Add method has already been called for this key
                            foreach (var item in Triggers.OfType<ListFlowTriggerInfo>().ToArray())
                            {
                                if (listTriggerReferences.TryGetValue(item.Name, out var handled))
                                {
                                    if (!handled)
                                    {
                                        listTriggerReferences[item.Name] = true;
                                        messages.AddError(ResourcesHelper.GetValue("FlowInfo_DuplicatedListTriggersAreNotAllowedForList_0_1_", item.Name, Name));
                                    }
                                }
                                else
                                {
                                    listTriggerReferences.Add(item.Name, false);
                                }
                            }
                        }
                        #endregion
                        #region Check for multiple occurrences of PeriodicFlowTriggers
                        // A flow may hold at most one periodic trigger.
                        if (Triggers.OfType<PeriodicFlowTriggerInfo>().Count() > 1)
                        {
                            messages.AddError(ResourcesHelper.GetValue("FlowInfo_OnlyOnePeriodicTriggerAllowed_0_", Name));
                        }
                        #endregion
                        #region Check for multiple equal occurrences of ScheduleFlowTriggers
                        // Schedule triggers are compared by their serialised JSON, so two triggers
                        // count as equal only when every serialised property matches.
                        var scheduleFlowTriggerInfos = Triggers.OfType<ScheduleFlowTriggerInfo>().ToArray();
                        if (scheduleFlowTriggerInfos != null && scheduleFlowTriggerInfos.Length > 1)
                        {
                            List<ScheduleFlowTriggerInfo> handledScheduleTriggers = new List<ScheduleFlowTriggerInfo>();
                            bool dupFound = false;
                            foreach (var triggerInfo in scheduleFlowTriggerInfos)
                            {
                                // Adding the current trigger first excludes it and all earlier
                                // ones from the inner comparison, so each pair is compared once.
                                handledScheduleTriggers.Add(triggerInfo);
                                var json = JsonHelper.SerializeObject(triggerInfo, false);
                                foreach (var otherTriggerInfo in scheduleFlowTriggerInfos.Where(t => !handledScheduleTriggers.Contains(t)))
                                {
                                    var otherJson = JsonHelper.SerializeObject(otherTriggerInfo, false);
                                    if (json == otherJson)
                                    {
                                        messages.AddError(ResourcesHelper.GetValue("FlowInfo_DuplicatedScheduleTriggersAreNotAllowed_0_", Name));
                                        dupFound = true;
                                        break;
                                    }
                                }

                                // Stops after the first duplicate pair, so at most one schedule
                                // error is reported per flow.
                                if (dupFound)
                                {
                                    break;
                                }
                            }
                        }
                        #endregion

                        // Due to problems caused by execution order (flow may try to reload a list, that it triggers itself)
                        // we deny this reference for the moment. We may remove this limitation later by postponing execution
                        // to a special point in the runtime executuion context (e.g. the next timer tick)
                        #region Relations list to reload and list to triggers
                        foreach (var trigger in Triggers.OfType<ListFlowTriggerInfo>())
                        {
                            // A list may not both trigger this flow and be reloaded by one of its
                            // steps; each matching pair adds its own error.
                            foreach (var step in Steps.OfType<LoadListFlowStepInfo>())
                            {
                                if (step.Name == trigger.Name)
                                {
                                    messages.AddError(ResourcesHelper.GetValue("FlowInfo_List_0_ThatTriggersAreNotAllowedToReloadInStep_1_", trigger.Name, Name));
                                }
                            }
                        }
                        #endregion
                        #region Relations function to run and function to triggers
                        // Likewise, a function that triggers this flow may not be run as one of
                        // its steps.
                        foreach (var trigger in Triggers.OfType<FunctionFlowTriggerInfo>())
                        {
                            foreach (var step in Steps.OfType<RunFunctionFlowStepInfo>())
                            {
                                if (step.Name == trigger.Name)
                                {
                                    messages.AddError(ResourcesHelper.GetValue("FlowInfo_Function_0_ThatTriggersAreNotAllowedToRunInStep_1_", trigger.Name, Name));
                                }
                            }
                        }
                        #endregion                        
                    }
                }
                #endregion
                #region Validate Steps
                // Steps are validated even when the trigger checks failed, so both kinds of error
                // are reported together.
                if (Steps.Count > 0)
                {
                    ValidationResultCollection stepsMessages = new ValidationResultCollection();
                    foreach (var s in Steps)
                    {
                        s.Validate(stepsMessages);
                    }
                    if (stepsMessages.Count > 0)
                    {
                        messages.AddRange(stepsMessages);
                    }
                    else
                    {
                        #region Check for duplicated LoadListFlowSteps referencing the same list
                        // Same once-per-name scheme as the list triggers: false marks the first
                        // use, true marks an already reported duplicate.
                        Dictionary<string, bool> loadListStepReferences = new Dictionary<string, bool>();
                        foreach (var item in Steps.OfType<LoadListFlowStepInfo>().ToArray())
                        {
                            if (loadListStepReferences.TryGetValue(item.Name, out var handled))
                            {
                                if (!handled)
                                {
                                    loadListStepReferences[item.Name] = true;
                                    messages.AddError(ResourcesHelper.GetValue("FlowInfo_DuplicatedLoadListStepsAreNotAllowed_0_1_", item.Name, Name));
                                }
                            }
                            else
                            {
                                loadListStepReferences.Add(item.Name, false);
                            }
                        }
                        #endregion
                        #region Check for duplicated OutToListFlowSteps referencing the same list
                        // Several steps writing to the same list only raise a warning, unlike
                        // duplicate load steps, which are errors.
                        Dictionary<string, bool> outToListStepReferences = new Dictionary<string, bool>();
                        foreach (var item in Steps.OfType<OutputToListFlowStepInfo>().ToArray())
                        {
                            if (outToListStepReferences.TryGetValue(item.Name, out var handled))
                            {
                                if (!handled)
                                {
                                    outToListStepReferences[item.Name] = true;
                                    messages.AddWarning(ResourcesHelper.GetValue("FlowInfo_DuplicatedOutputToListStepsAreDetected_0_1_", item.Name, Name));
                                }
                            }
                            else
                            {
                                outToListStepReferences.Add(item.Name, false);
                            }
                        }
                        #endregion
                    }
                }
                #endregion
            }

            // Base validation runs last, after this flow's own checks, even when the name was
            // missing.
            base.Validate(messages);
        }

        #endregion

        #region IHasDataSourceReferences
        /// <summary>
        /// Determines whether the specified data element name is used by this flow.
        /// </summary>
        /// <param name="element">The data element to check.</param>
        /// <returns><see langword="true"/> if the element name is used; otherwise, <see langword="false"/>.</returns>
        public virtual bool IsDataElementUsed(DataElementInfo element)
        {
            ObjectContext.Set(this);
            // A trigger reference is enough; steps are checked only when no trigger uses the
            // element.
            if (Triggers.IsDataElementUsed(element) || Steps.IsDataElementUsed(element))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates all references to a data source element.
        /// </summary>
        /// <param name="oldName">The old element name.</param>
        /// <param name="newName">The new element name.</param>
        public virtual void UpdateDataElementReferences(string oldName, string newName)
        {
            foreach (var t in Triggers)
            {
                t.UpdateDataElementReferences(oldName, newName);
            }

            foreach (var s in Steps)
            {
                s.UpdateDataElementReferences(oldName, newName);
            }
        }
        #endregion

        #region IHasFunctionScriptReferences
        /// <summary>
        /// Determines whether the specified function script name is used by this flow.
        /// </summary>
        /// <param name="function">The function script to check.</param>
        /// <returns><see langword="true"/> if the function script name is used; otherwise, <see langword="false"/>.</returns>
        public virtual bool IsFunctionScriptUsed(FunctionScriptInfo function)
        {
            ObjectContext.Set(this);
            // The failure function counts as a reference as well as triggers and steps.
            if (FailureFunctionName == function.Name || Triggers.IsFunctionScriptUsed(function) || Steps.IsFunctionScriptUsed(function))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates all references to a function script.
        /// </summary>
        /// <param name="oldName">The old function script name.</param>
        /// <param name="newName">The new function script name.</param>
        public virtual void UpdateFunctionScriptReferences(string oldName, string newName)
        {
            // The comparison is exact and case-sensitive, so a failure function name in other
            // casing is not renamed.
            if (oldName == FailureFunctionName)
            {
                FailureFunctionName = newName;
            }

            foreach (var t in Triggers)
            {
                t.UpdateFunctionScriptReferences(oldName, newName);
            }

            foreach (var s in Steps)
            {
                s.UpdateFunctionScriptReferences(oldName, newName);
            }
        }
        #endregion

        /// <summary>
        /// Writes the configuration information as XML.
        /// </summary>
        /// <param name="writer">The <see cref="XmlTextWriter"/> to write to.</param>
        public virtual void ToXml(XmlTextWriter writer)
        {
            // Sets the context before writing, so triggers and steps can reach the owning flow
            // while they serialise.
            ObjectContext.Set(this);
            writer.WriteStartElement("Flow");
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("Name", Name);
            // IsEnabled is written only when false, so a missing attribute means enabled.
            if (!IsEnabled)
            {
                writer.WriteAttributeString("IsEnabled", "False");
            }
            if (!string.IsNullOrEmpty(FailureFunctionName))
            {
                writer.WriteAttributeString("FailureFunctionName", FailureFunctionName);
            }

            Triggers.ToXml(writer);
            Steps.ToXml(writer);

            writer.WriteEndElement();
        }
    }
}
