/*
 * A connector for inline value inputs: it enables quick add and moves the quick-add button 12
 * units left, where the base button has a zero left margin.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class InlineInputConnector : Connector
    {
        public InlineInputConnector(Connection connection)
            : base(connection)
        {
            this.Margin = new Thickness(1, 0.5, -0.5, -0.5);
        }

        protected override bool IsQuickAddPossible()
        {
            return true;
        }

        protected override QuickAddButton CreateQuickAddButton()
        {
            var button = base.CreateQuickAddButton();
            button.Margin = new Thickness(-12, -3, 0, 0);

            return button;
        }
    }
}
