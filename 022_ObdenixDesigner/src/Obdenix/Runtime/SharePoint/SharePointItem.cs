/*
 * Holds one list row as positional string values plus its parsed ID and version, with helpers to
 * pick out key columns and compare rows.
 */
using System.Collections.Generic;

namespace Obdenix.Runtime.SharePoint
{
    public class SharePointItem
    {
        /// <summary>
        /// Gets or sets the internal ID of the record.
        /// </summary>
        /// <remarks>
        /// The default value is -1 (invalid ID) to mark optimistically this item as "new" or "anonymous" one.
        /// </remarks>
        public int InternalID { get; set; } = -1;
        public int VersionNumber { get; set; }
        public string[] PrimaryKeys { get; set; }
        public string[] AllValues { get; set; }

        /// <summary>
        /// Unparsable input gives 0, not the -1 default. For example, "12" sets InternalID to 12
        /// and "abc" sets it to 0, and versionNumber works the same way.
        /// </summary>
        public void ParseItemsMetaValues(string internalID, string versionNumber)
        {
            if (int.TryParse(internalID, out int internalIdOut))
            {
                InternalID = internalIdOut;
            }
            else
            {
                InternalID = 0;
            }

            if (int.TryParse(versionNumber, out int versionNumberOut))
            {
                VersionNumber = versionNumberOut;
            }
            else
            {
                VersionNumber = 0;
            }
        }

        /// <summary>
        /// AllValues must be filled first, and the keys keep the order of keyIndices. For example,
        /// indices [2, 0] over ["x","y","z"] give ["z","x"].
        /// </summary>
        public void SetPrimaryKeys(List<int> keyIndices)
        {
            PrimaryKeys = new string[keyIndices.Count];

            var pos = 0;
            foreach (var keyIndex in keyIndices)
            {
                PrimaryKeys[pos] = AllValues[keyIndex];
                pos++;
            }
        }

        /// <summary>
        /// Walks otherItem's values by position and stops at the first mismatch. For example, this
        /// ["a","b"] against ["a","c"] returns false at position 1. ID, version and keys are
        /// ignored.
        /// </summary>
        public bool Equals(SharePointItem otherItem)
        {
            var equal = true;

            var pos = 0;
            foreach (var otherAllValueItem in otherItem.AllValues)
            {
                if (!otherAllValueItem.Equals(AllValues[pos]))
                {
                    equal = false;
                    break;
                }
                pos++;
            }

            return equal;
        }
    }
}
