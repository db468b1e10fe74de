using Obdenix.Designer;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
///     サイズ変更アドーナーを定義します。
/// </summary>
internal class SizeAdorner : DesignerAdorner
{
    /// <summary>
    ///     <see cref="SizeAdorner"/> クラスの新しいインスタンスを生成します。
    /// </summary>
    /// <param name="designer">
    ///     サイズ変更アドーナーと同じ Designer オブジェクトを設定します。
    /// </param>
    /// <param name="control">
    ///     サイズ変更アドーナーを設定するデザイナーコントロールを指定します。
    /// </param>
    public SizeAdorner(Designer designer, DesignerControl control, string orientation) : base(control, designer)
    {
        SizeChromeParts parts;

        // "WE" shows only the width and "NS" only the height. Any other orientation, including
        // null, shows both.
        if (orientation == "WE")
            parts = SizeChromeParts.Width;
        else if (orientation == "NS")
            parts = SizeChromeParts.Height;
        else
            parts = SizeChromeParts.Width | SizeChromeParts.Height;

        IsClipEnabled = true;

        // One chrome is attached to the single control being resized.
        Visuals.Add(new SizeChrome(control, parts));
    }
}
