/*
 * Shows which flows use a list element, either as a trigger or as a step, and opens the flow
 * manager from the same panel. SetElement stores the element and rebuilds the display, and Update
 * recomputes both name lists from the project's flows every time. With no flows, the control
 * collapses itself, unless it is refreshed after the manager dialog, where it stays visible. The
 * manage button opens the dialog on the first related flow and stores the edited flows back into
 * the package.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

public partial class TriggeringFlowsIndicator : UserControl
{
    public TriggeringFlowsIndicator()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Can stay null; in that case Update shows nothing and the manager opens with no flow
    /// selected.
    /// </summary>
    private ListElementInfo _element;

    internal void SetElement(ListElementInfo element)
    {
        _element = element;
        // Passes true so an element used by no flow hides the whole control.
        Update(true);
    }

    public void Update(bool hideContent = true)
    {
        // Both texts and panels are reset first, so names from an earlier element never stay on
        // screen.
        TriggeringFlowsTextBlock.Text = string.Empty;
        ReloadingFlowsTextBlock.Text = string.Empty;
        TriggeringFlowsPanel.Visibility = Visibility.Collapsed;
        ReloadingFlowsPanel.Visibility = Visibility.Collapsed;

        if (_element != null)
        {
            var triggeringFlows = ObdenixProject.Package.Flows.GetFlowsListElementIsUsedAsTrigger(_element);
            var reloadingFlows = ObdenixProject.Package.Flows.GetFlowsListElementIsUsedAsStep(_element);
            if (triggeringFlows.Count > 0)
            {
                TriggeringFlowsTextBlock.Text = JoinFlowNames(triggeringFlows);
                TriggeringFlowsPanel.Visibility = Visibility.Visible;
            }

            if (reloadingFlows.Count > 0)
            {
                ReloadingFlowsTextBlock.Text = JoinFlowNames(reloadingFlows);
                ReloadingFlowsPanel.Visibility = Visibility.Visible;
            }

            // Showing the control here undoes an earlier collapse, for example once an element
            // gains a flow.
            if (triggeringFlows.Count > 0 || reloadingFlows.Count > 0)
            {
                Visibility = Visibility.Visible;
                return;
            }
        }

        // With hideContent false the control keeps its current visibility, so after editing flows
        // the button stays reachable even when the lists are empty.
        if (hideContent)
        {
            Visibility = Visibility.Collapsed;
        }
    }

    private static string JoinFlowNames(System.Collections.Generic.List<FlowInfo> flows)
    {
        // Names "A" and "B" give "A, B"; the trim also strips any commas or spaces at the end of
        // the last name.
        return string.Join(", ", flows.Select(f => f.Name).ToArray()).TrimEnd(',', ' ');
    }

    private void OnManageFlowsButtonClick(object sender, RoutedEventArgs args)
    {
        ObjectExtensions.TryRun(this, () =>
        {
            // Trigger flows come first: the step list is only used when the element triggers no
            // flow, and the first entry of the list is preselected.
            FlowInfo flow = null;
            if (_element != null)
            {
                var usedInFlows = ObdenixProject.Package.Flows.GetFlowsListElementIsUsedAsTrigger(_element);
                if (usedInFlows.Count == 0)
                {
                    usedInFlows = ObdenixProject.Package.Flows.GetFlowsListElementIsUsedAsStep(_element);
                }

                if (usedInFlows.Count > 0)
                {
                    flow = usedInFlows[0];
                }
            }

            var package = ObdenixProject.Package;
            var parentWindow = DependencyObjectExtensions.GetParentOfBaseType<Window>(this);
            var dialog = new ManageFlowsDialog(package.Flows, flow)
            {
                Owner = parentWindow
            };

            // Only an accepted dialog replaces package.Flows; cancel leaves the package and the
            // display unchanged.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                package.Flows = dialog.Flows;
                Update(false);
            }
        });
    }
}
