/*
 * Shows which flows use a list element, with one section for flows it triggers and one for flows
 * that use it as a step. Each flow name becomes a link-styled button that keeps the flow ID in its
 * Tag. Clicking it raises the bubbling FlowLinkClicked routed event with that ID. If Update is
 * called before the template exists, the list is stored and rendered from OnApplyTemplate.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Button = System.Windows.Controls.Button;

namespace Obdenix.Designer.Controls
{
    #region Event Handler

    public delegate void FlowLinkClickedEventHandler(object sender, FlowLinkClickedRoutedEventArgs e);

    #endregion Event Handler

    #region Event Args

    /// <summary>
    /// Carries the ID of the flow whose link was clicked to handlers up the element tree.
    /// </summary>
    public class FlowLinkClickedRoutedEventArgs : RoutedEventArgs
    {
        public FlowLinkClickedRoutedEventArgs(RoutedEvent routedEvent, object source, Guid flowID) : base(routedEvent, source)
        {
            FlowId = flowID;
        }

        public Guid FlowId { get; private set; }
    }

    #endregion  Event Handler

    internal class FlowUsageInfoBox : InfoBox
    {

        #region Event

        /// <summary>
        /// Raised, when the Link of a Flow is clicked.
        /// </summary>
        public static readonly RoutedEvent FlowLinkClickedEvent = EventManager.RegisterRoutedEvent("FlowLinkClicked", RoutingStrategy.Bubble, typeof(FlowLinkClickedEventHandler), typeof(FlowUsageInfoBox));

        /// <summary>
        /// Maps the CLR event onto the routed event, so handlers on ancestor elements also receive
        /// it through bubbling.
        /// </summary>
        public event FlowLinkClickedEventHandler FlowLinkClicked
        {
            add { base.AddHandler(FlowLinkClickedEvent, value); }
            remove { base.RemoveHandler(FlowLinkClickedEvent, value); }
        }

        protected void RaiseFlowLinkClicked(Guid flowID)
        {
            OnFlowLinkClicked(new FlowLinkClickedRoutedEventArgs(FlowLinkClickedEvent, this, flowID));
        }

        /// <summary>
        /// Overrides that do not call base stop the event from being raised.
        /// </summary>
        protected virtual void OnFlowLinkClicked(FlowLinkClickedRoutedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        #endregion Event

        /// <summary>
        /// List passed to Update before the template was applied; only the latest such call is
        /// kept.
        /// </summary>
        private ListElementInfo _listToUpdate = null;


        protected StackPanel InfoPanel { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each template application replaces Content with a fresh empty panel, which is why a
            // pending list has to be rendered again here.
            this.Content = this.InfoPanel = new StackPanel()
            {
                Margin = new Thickness(10, 6, 10, 6)
            };

            // Set before the replay so the replayed Update renders instead of deferring again.
            TemplateApplied = true;

            if (_listToUpdate != null)
            {
                this.Update(_listToUpdate);
                // Cleared so the same pending list is not rendered a second time.
                _listToUpdate = null;
            }
        }

        internal void Update(ListElementInfo list)
        {
            if (!TemplateApplied)
            {
                _listToUpdate = list;
                return;
            }

            // Rebuilds from scratch, dropping the buttons and handlers from the previous call.
            this.InfoPanel.Children.Clear();

            // A null list gets the same "not used" message as a list that no flow references.
            if (list == null)
            {
                this.InfoPanel.Children.Add(new TextBlock() { Text = ResourcesHelper.GetValue("FlowUsageInfoBox_ElementNotUsedInFlows") });
                return;
            }

            // If the resource is not found the Style is null and the buttons keep the default
            // button look.
            var hyperlinkStyle = Application.Current.TryFindResource("LinkButton") as Style;

            var package = ObdenixProject.Package;

            // A null or empty result skips the whole trigger section, including its heading.
            var triggeringFlows = package.Flows.GetFlowsListElementIsUsedAsTrigger(list);
            if (triggeringFlows != null && triggeringFlows.Count > 0)
            {
                this.InfoPanel.Children.Add(new TextBlock()
                {
                    Text = ResourcesHelper.GetValue("FlowUsageInfoBox_TriggeringFlows"),
                    FontWeight = FontWeights.Bold
                });

                foreach (var flow in triggeringFlows)
                {
                    var panel = new StackPanel()
                    {
                        Orientation = System.Windows.Controls.Orientation.Horizontal
                    };
                    panel.Children.Add(new TextBlock() { Text = "•" });
                    // Tag holds the flow ID that OnLinkButtonClick reads back.
                    var hyperlink = new Button()
                    {
                        Content = flow.Name,
                        Tag = flow.ID,
                        Margin = new Thickness(4, 0, 0, 0),
                        Style = hyperlinkStyle
                    };
                    hyperlink.Click += this.OnLinkButtonClick;

                    panel.Children.Add(hyperlink);

                    this.InfoPanel.Children.Add(panel);
                }
            }

            var relaodingFlows = package.Flows.GetFlowsListElementIsUsedAsStep(list);
            if (relaodingFlows != null && relaodingFlows.Count > 0)
            {
                // The heading gets a top margin of 6 only when a trigger section sits above it;
                // otherwise the margin is 0.
                this.InfoPanel.Children.Add(new TextBlock()
                {
                    Text = ResourcesHelper.GetValue("FlowUsageInfoBox_ReloadingFlows"),
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, (triggeringFlows != null && triggeringFlows.Count > 0) ? 6 : 0, 0, 0)
                });

                foreach (var flow in relaodingFlows)
                {
                    var panel = new StackPanel()
                    {
                        Orientation = System.Windows.Controls.Orientation.Horizontal
                    };
                    panel.Children.Add(new TextBlock() { Text = "•" });
                    var hyperlink = new Button()
                    {
                        Content = flow.Name,
                        Tag = flow.ID,
                        Margin = new Thickness(4, 0, 0, 0),
                        Style = hyperlinkStyle
                    };
                    hyperlink.Click += this.OnLinkButtonClick;

                    panel.Children.Add(hyperlink);

                    this.InfoPanel.Children.Add(panel);
                }
            }

            // Reached with a non-null list that appears in neither section, so a message replaces
            // the empty panel.
            if ((triggeringFlows == null || triggeringFlows.Count == 0) &&
                (relaodingFlows == null || relaodingFlows.Count == 0))
            {
                this.InfoPanel.Children.Add(new TextBlock()
                {
                    Text = ResourcesHelper.GetValue("FlowUsageInfoBox_ElementNotUsedInFlows")
                });
            }

            return;
        }

        protected virtual void OnLinkButtonClick(object sender, RoutedEventArgs e)
        {
            // The sender is one of the buttons created in Update, whose Tag is always a flow Guid.
            this.RaiseFlowLinkClicked((Guid)(sender as FrameworkElement).Tag);
        }
    }
}
