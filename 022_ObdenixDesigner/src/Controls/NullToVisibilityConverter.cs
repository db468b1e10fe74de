/*
 * Converters that drive tree-item visuals. TreeViewItemToContextMenuConverter maps keys such as
 * "Node-" or "Leaf-" plus the item type to menu providers. For the bound item, it builds a menu
 * from the current project package and returns the menu only when it has entries. The visibility
 * converter receives that converter as its parameter and repeats the lookup, so an element shows
 * exactly when a non-empty menu would appear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Controls
{
	/// <summary>
	/// Shows an element only while the bound value is set: null gives Collapsed, anything else
	/// Visible.
	/// </summary>
	internal class NullToVisibilityConverter : IValueConverter
	{
		public static readonly NullToVisibilityConverter Instance = new NullToVisibilityConverter();

		public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		{
			return value == null ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	internal class TreeViewItemContextMenuNullToVisibilityConverter : IValueConverter
	{
		public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		{
			// Without a TreeViewItemToContextMenuConverter parameter, every node or leaf yields
			// Collapsed.
			TreeViewItemToContextMenuConverter? converter = parameter as TreeViewItemToContextMenuConverter;
			if (value is TreeViewNodeItem node)
			{
				string key = "Node-{0}".ReplaceWith(node.Type);
				if (converter != null && converter.ContextMenus.TryGetValue(key, out Func<object, PackageInfo?, ContextMenu?>? provider))
				{
					// Calling the provider builds a menu only to count its items. An empty or null
					// menu collapses the element, matching the null the menu converter returns.
					ContextMenu? menu = provider(node, ObdenixProject.Package);
					if (menu != null && menu.Items.Count > 0)
					{
						return Visibility.Visible;
					}

					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Collapsed;
				}
			}
			else if (value is TreeViewLeafItem leaf)
			{
				string key = "Leaf-{0}".ReplaceWith(leaf.Type);
				if (converter != null && converter.ContextMenus.TryGetValue(key, out Func<object, PackageInfo?, ContextMenu?>? provider))
				{
					ContextMenu? menu = provider(leaf, ObdenixProject.Package);
					if (menu != null && menu.Items.Count > 0)
					{
						return Visibility.Visible;
					}

					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Collapsed;
				}
			}

			// Values that are neither nodes nor leaves yield null rather than a Visibility.
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	internal class TreeViewItemToContextMenuConverter : IValueConverter
	{
		/// <summary>
		/// Fill these entries before the binding evaluates. Keys are the prefix plus the item type,
		/// and each provider receives the item and the current package.
		/// </summary>
		public Dictionary<string, Func<object, PackageInfo?, ContextMenu?>> ContextMenus { get; } = new();

		public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		{
			if (value is TreeViewNodeItem node)
			{
				string key = "Node-{0}".ReplaceWith(node.Type);
				if (ContextMenus.ContainsKey(key))
				{
					// Item types without a registered provider get no context menu.
					ContextMenu? menu = ContextMenus[key](node, ObdenixProject.Package);
					if (menu != null && menu.Items.Count > 0)
					{
						return menu;
					}

					return null;
				}
				else
				{
					return null;
				}
			}
			else if (value is TreeViewLeafItem leaf)
			{
				string key = "Leaf-{0}".ReplaceWith(leaf.Type);
				if (ContextMenus.ContainsKey(key))
				{
					ContextMenu? menu = ContextMenus[key](leaf, ObdenixProject.Package);
					if (menu != null && menu.Items.Count > 0)
					{
						return menu;
					}

					return null;
				}
				else
				{
					return null;
				}
			}

			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
