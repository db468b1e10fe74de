/*
 * Pairs an indicator ID with a resource ID, and keeps such pairs in a list that can also be
 * searched by ID without regard to case.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Obdenix.Designer.Controls;

[DebuggerDisplay("{ID}: {ID}")]
internal struct ThumbIndicatorItem
{
    /// <summary>
    /// IDを取得します。
    /// </summary>
    public string ID { get; }

    /// <summary>
    /// リソースIDを取得します。
    /// </summary>
    public string ResourceID { get; }

    /// <summary>
    /// 新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="id">例：WE</param>
    /// <param name="resourceID">リソースID</param>
    public ThumbIndicatorItem(string id, string resourceID)
    {
        ID = id;
        ResourceID = resourceID;
    }
}

internal class ThumbIndicatorItemCollection : List<ThumbIndicatorItem>
{
    public ThumbIndicatorItemCollection()
    {
    }

    public ThumbIndicatorItemCollection(int capacity) : base(capacity)
    {
    }

    /// <summary>
    /// サムインジケーター情報のコレクションへのインデクサを取得します。
    /// </summary>
    /// <param name="id">ID</param>
    /// <returns>サムインジケーター情報</returns>
    public ThumbIndicatorItem this[string id]
    {
        get
        {
            // Returns the first item whose ID matches id ignoring case; items with a null ID never
            // match. With no match, the default struct comes back, with both ID and ResourceID
            // null.
            return this.FirstOrDefault(i => i.ID?.Equals(id, System.StringComparison.OrdinalIgnoreCase) == true);
        }
    }
}
