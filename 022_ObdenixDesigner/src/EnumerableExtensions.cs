using System;
using System.Collections.Generic;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Each path segment is matched first against the top-level items, then against the current
        /// node's children. A top-level miss on the first segment leaves currentItem null and
        /// returns null. A leaf matching early is returned even if more segments remain.
        /// </summary>
        public static TreeViewBaseItem FindByPath(this IEnumerable<TreeViewNodeItem> item, string path)
        {
            string[] pathParts = path.Split(".");
            TreeViewNodeItem currentItem = null;
            for (int i = 0; i < pathParts.Length; i++)
            {
                foreach (TreeViewNodeItem current in item)
                {
                    if (current.Name == pathParts[i])
                    {
                        currentItem = current;
                        break;
                    }
                }

                if (currentItem == null)
                {
                    return null;
                }

                foreach (TreeViewBaseItem current in currentItem.Children)
                {
                    if (current.Name == pathParts[i])
                    {
                        if (i == pathParts.Length - 1 || current is TreeViewLeafItem)
                        {
                            return current;
                        }

                        if (current is TreeViewNodeItem node)
                        {
                            currentItem = node;
                            break;
                        }
                    }
                }
            }

            return null;
        }
    }
}
