/*
 * Holds package explorer item information grouped first by tree node item type, then by a string
 * key; the outer dictionary starts empty.
 */
using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;

namespace Obdenix.Designer.DataModels
{
    public class PackageExplorerInfo : InfoObject
    {
        public PackageExplorerInfo()
        {
            PackageExplorerFoldersInfo = new Dictionary<TreeViewNodeItemTypes, Dictionary<String, PackageExplorerItemInfo>>();
        }

        /// <summary>
        /// The constructor creates only the outer dictionary, so the inner dictionary for a type
        /// has to be added before any item can be stored under that type.
        /// </summary>
        private Dictionary<TreeViewNodeItemTypes, Dictionary<String, PackageExplorerItemInfo>> _packageExplorerFoldersInfo;

        /// <summary>
        /// PackageExplorerTreeItems
        /// </summary>
        public Dictionary<TreeViewNodeItemTypes, Dictionary<String, PackageExplorerItemInfo>> PackageExplorerFoldersInfo
        {
            get => _packageExplorerFoldersInfo;
            set => SetProperty(value, ref _packageExplorerFoldersInfo);
        }

    }
}
