using System;
using System.Linq;
using System.Windows.Controls;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="TabControl"/>.
/// </summary>
internal static class TabControlExtensions
{
	/// <summary>
	/// Pre-loads all <see cref="TabControl"/> tabs.
	/// </summary>
	/// <param name="tabControl"></param>
	public static void PreloadTabs(this TabControl tabControl)
	{
		// Only tab controls with two or more items are preloaded. The control stays invisible
		// until every tab has loaded.
		if (tabControl != null && tabControl.Items != null && tabControl.Items.Count > 1)
		{
			tabControl.Opacity = 0;
			Action onComplete = () =>
			{
				tabControl.SelectedIndex = 0;
				tabControl.Opacity = 1;
			};
			// The chain starts at index 1. Index 0 is reselected at the end, and it is taken to be
			// loaded already. If item 1 is not a TabItem, the control is shown straight away.
			if (tabControl.Items[1] is TabItem tabItemToPreload)
			{
				tabControl.PreloadTab(tabItemToPreload, onComplete);
			}
			else
			{
				onComplete();
			}
		}
	}

	/// <summary>
	/// Pre-loads a <see cref="TabControl"/> tab.
	/// </summary>
	/// <param name="tabControl"></param>
	/// <param name="tabItem"></param>
	/// <param name="onComplete"></param>
	private static void PreloadTab(this TabControl tabControl, TabItem tabItem, Action onComplete = default)
	{
		if (tabControl != null && tabItem != null)
        {
            // load next tab when this tab is loaded
            tabItem.Loaded += (object sender, System.Windows.RoutedEventArgs e) =>
            {
                // Cast throws if any item is not a TabItem, and the chain stops at the first
                // non-TabItem it meets.
                if (tabItem != tabControl.Items.Cast<TabItem>().Last())
                {
                    int nextIndex = tabControl.Items.IndexOf(tabItem) + 1;
                    if (tabControl.Items[nextIndex] is TabItem nextTabItem)
                    {
                        tabControl.PreloadTab(nextTabItem, onComplete);
                    }
                }
                else
                {
                    onComplete?.Invoke();
                }
            };

            // select tab
            tabControl.SelectedItem = tabItem;
		}
	}
}
