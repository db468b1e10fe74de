/*
 * Stores block snapshots as XML strings keyed by block ID, refusing duplicates, and later rebuilds
 * live blocks from them inside a given workspace. AddBlock is the way entries get in, CreateBlock
 * rebuilds one stored ID, and CreateBlocks lazily rebuilds every stored entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    public class BlockXmlMapCollection: Dictionary<string, string>
    {
        /// <summary>
        /// Hides Dictionary.Add when called through this type, so entries go through AddBlock.
        /// </summary>
        public new void Add(string key, string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns false for a null block, a blank ID, XML whose hash code matches any stored
        /// value, or an ID already present. An existing entry is never replaced. Each add hashes
        /// every stored string once.
        /// </summary>
        public bool AddBlock(Block block)
        {
            if (block != null && block.ID.IsNotNullOrWhiteSpace())
            {
                var blockXml = block.ToXml(true, true, false);
                var hashCode = blockXml.GetHashCode();

                foreach (var otherXml in this.Values)
                {
                    if (otherXml.GetHashCode() == hashCode)
                    {
                        return false;
                    }
                }

                if (!this.ContainsKey(block.ID))
                {
                    base.Add(block.ID, blockXml);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when workspace is null, the ID is not stored, or FromXml yields null. id
        /// must not be null, because Dictionary.TryGetValue rejects a null key.
        /// </summary>
        public Block CreateBlock(Workspace workspace, string id)
        {
            if (workspace != null && this.TryGetValue(id, out var blockXml))
            {
                var block = Block.FromXml(blockXml, workspace, true);

                if (block != null)
                {
                    return block;
                }
            }

            return null;
        }

        /// <summary>
        /// Iterator: nothing runs until it is enumerated, and each enumeration builds fresh Block
        /// objects. A null workspace yields nothing. IDs in idsToIgnore are skipped after a linear
        /// search, and entries whose XML gives no block are left out.
        /// </summary>
        public IEnumerable<(string blockID, Block block)> CreateBlocks(Workspace workspace, string[] idsToIgnore = null)
        {
            if (workspace != null)
            {
                if (idsToIgnore == null)
                {
                    idsToIgnore = new string[0];
                }

                foreach (var pair in this)
                {
                    var id = pair.Key;

                    if (idsToIgnore.Contains(id))
                    {
                        continue;
                    }

                    var block = Block.FromXml(pair.Value, workspace, true);

                    if (block != null)
                    {
                        yield return (id, block);
                    }
                }
            }
        }
    }
}
