/*
 * Decides whether two connections may join by comparing their Check arrays. Both methods are
 * virtual, so subclasses can add rules.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    public class ConnectionChecker
    {
        public virtual bool CanConnect(Connection a, Connection b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            return this.AreTypesMatching(a, b);
        }

        /// <summary>
        /// A null Check on either side accepts anything; otherwise one shared entry is enough. For
        /// example, {"Number"} against {"String","Number"} matches, while an empty non-null array
        /// matches nothing.
        /// </summary>
        protected virtual bool AreTypesMatching(Connection a, Connection b)
        {
            var aTypes = a.Check;
            var bTypes = b.Check;

            if (aTypes == null || bTypes == null)
            {
                return true;
            }

            for (var i = 0; i < aTypes.Length; i++)
            {
                if (Array.IndexOf(bTypes, aTypes[i]) != -1)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
