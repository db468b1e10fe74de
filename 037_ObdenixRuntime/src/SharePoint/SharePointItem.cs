/*
 * Holds one item's values as strings, its numeric ID and version, and the primary keys picked out
 * of those values. Callers parse the meta values, fill AllValues before SetPrimaryKeys, and
 * compare items value by value.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Runtime.SharePoint
{
    public class SharePointItem
    {
        /// <summary>
        /// Starts at -1 until ParseItemsMetaValues runs, which stores 0 when the text is not an
        /// integer.
        /// </summary>
        public int InternalID { get; set; } = -1;
        
        public int VersionNumber { get; set; }

        public string[] PrimaryKeys { get; set; }

        public string[] AllValues { get; set; }

        public void ParseItemsMetaValues(string internalID, string versionNumber)
        {
            if(int.TryParse(internalID, out int tmpInt))
                InternalID = tmpInt;

            else
                InternalID = 0;

            if(int.TryParse(versionNumber, out tmpInt))
                VersionNumber = tmpInt;

            else
                VersionNumber = 0;
        }


        /// <summary>
        /// Copies the value at each index in list order, so indices [2, 0] give { AllValues[2],
        /// AllValues[0] }.
        /// </summary>
        public void SetPrimaryKeys(List<int> keyIndices)
        {
            PrimaryKeys = new string[keyIndices.Count];
            var i = 0;
            foreach(var index in keyIndices)
            {
                PrimaryKeys[i] = AllValues[index];
                i++;
            }
        }

        /// <summary>
        /// Walks otherItem's values by position against this item's values and stops at the first
        /// value that differs.
        /// </summary>
        public bool Equals(SharePointItem otherItem)
        {
            var isSame = true;

            var index = 0;
            foreach(var otherValue in otherItem.AllValues)
            {
                if(!otherValue.Equals(AllValues[index]))
                {
                    isSame = false;
                    break;
                }

                index++;
            }

            return isSame;
        }
    }
}
