/*
 * Holds the tiles of a live tile box. It clones them one by one and answers whether any tile uses
 * a given data element, resource or style.
 */
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    class LiveTileInfoCollection : InfoObjectCollection<LiveTileInfo>
    {
        protected override object CloneOverride()
        {
            LiveTileInfoCollection liveTileInfos = new LiveTileInfoCollection();
            foreach (LiveTileInfo liveTileInfo in this)
            {
                // Each tile is cloned, so the new collection holds no LiveTileInfo from the
                // original.
                liveTileInfos.Add(liveTileInfo.Clone() as LiveTileInfo);
            }

            return liveTileInfos;
        }

        public bool IsDataElementUsed(DataElementInfo element)
        {
            // Returns on the first tile that reports use, and an empty collection returns false.
            // The resource and style checks below follow the same pattern.
            foreach (var liveTileInfo in this)
            {
                if (liveTileInfo.IsDataElementUsed(element))
                    return true;
            }

            return false;
        }

        public bool IsResourceElementUsed(ResourceInfo resource)
        {
            foreach (var liveTileInfo in this)
            {
                if (liveTileInfo.IsResourceElementUsed(resource))
                    return true;
            }

            return false;
        }

        public bool IsStyleElementUsed(StyleInfo style)
        {
            foreach (var liveTileInfo in this)
            {
                if (liveTileInfo.IsStyleElementUsed(style))
                    return true;
            }

            return false;
        }

        public void ToXml(XmlTextWriter writer)
        {
            // Nothing is written for an empty collection; otherwise each tile writes its own XML
            // in collection order.
            if (Count > 0)
            {
                foreach (LiveTileInfo liveTileInfo in this)
                {
                    liveTileInfo.ToXml(writer);
                }
            }
        }
    }
}
