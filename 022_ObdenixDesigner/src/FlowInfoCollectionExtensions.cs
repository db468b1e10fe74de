/*
 * Queries a flow collection for flows that reference a list element, and builds the Hubflows tree
 * node that shows each flow as a sorted leaf. Both queries match by name only and return an empty
 * list for a null collection.
 */
using System.Collections.Generic;
using System.Linq;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    internal static class FlowInfoCollectionExtensions
    {
        public static List<FlowInfo> GetFlowsListElementIsUsedAsTrigger(this FlowInfoCollection value, ListElementInfo list)
        {
            List<FlowInfo> items = new List<FlowInfo>();
            if (value != null)
            {
                foreach (FlowInfo flow in value)
                {
                    // Only triggers of type ListFlowTriggerInfo are compared, by Name against the
                    // list's Name; the step query below does the same with LoadListFlowStepInfo
                    // steps.
                    if (flow.Triggers.OfType<ListFlowTriggerInfo>().Any(t => t.Name == list.Name))
                    {
                        items.Add(flow);
                    }
                }
            }

            return items;
        }

        public static List<FlowInfo> GetFlowsListElementIsUsedAsStep(this FlowInfoCollection value, ListElementInfo list)
        {
            List<FlowInfo> items = new List<FlowInfo>();
            if (value != null)
            {
                foreach (FlowInfo flow in value)
                {
                    if (flow.Steps.OfType<LoadListFlowStepInfo>().Any(t => t.Name == list.Name))
                    {
                        items.Add(flow);
                    }
                }
            }

            return items;
        }

        public static TreeViewNodeItem ToTreeViewNode(this FlowInfoCollection value)
        {
            return value.ToTreeViewNode(null);
        }

        public static TreeViewNodeItem ToTreeViewNode(this FlowInfoCollection value, TreeViewNodeItem parent)
        {
            TreeViewRootNodeItem nodeHubflows = new TreeViewRootNodeItem("Hubflows", TreeViewNodeItemTypes.HubflowRoot) 
            { 
                Parent = parent, ToolTip = ResourcesHelper.GetValue("DataInfoExtensions_Add_manageHubflows")
            };

            // Binds the node's Name property to the _General_Hubflows resource key through
            // LocalizationManager.
            LocalizationManager.SetResourceValue(LocalizationManager.Property(nodeHubflows, nodeHubflows.GetType().GetProperty("Name")), "_General_Hubflows");

            if (value != null && value.Count > 0)
            {
                foreach (FlowInfo flow in value)
                {
                    // A blank name is replaced on the flow model itself, unique against the names
                    // of all flows; the Select runs again on each pass, so names given earlier in
                    // the loop are already counted.
                    if (flow.Name.IsNullOrWhiteSpace())
                    {
                        flow.Name = NameHelper.CreateUniqueName("Flow1", 
                            value.Select(f => f.Name).ToArray());
                    }

                    // Data holds the flow name and Object the flow itself; AddLeafSorted decides
                    // the leaf's position rather than collection order.
                    TreeViewLeafItem node = new TreeViewLeafItem(flow.Name, TreeViewLeafItemTypes.Hubflow) 
                    { 
                        Parent = nodeHubflows, IconName = "pb_icon_flows", Data = flow.Name, Object = flow 
                    };
                    TreeViewNodeItemExtensions.AddLeafSorted(nodeHubflows, node);
                }
            }

            // The first child is selected and the root expanded only when at least one leaf
            // exists; an empty root is still returned, with neither set here.
            if (nodeHubflows.Children.Count > 0 && nodeHubflows.Children[0] is TreeViewBaseItem node_)
            {
                node_.IsSelected = true;
                nodeHubflows.IsExpanded = true;
            }

            return nodeHubflows;
        }
    }
}
