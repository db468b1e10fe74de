using System.Windows;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
///     サイズ変更アドーナーを定義します。
/// </summary>
internal class SizeGroupAdorner : DesignerAdorner
{
    /// <summary>
    ///     <see cref="SizeGroupAdorner"/> クラスの新しいインスタンスを生成します。
    /// </summary>
    /// <param name="designer">
    ///     サイズ変更アドーナーと同じ Designer オブジェクトを設定します。
    /// </param>
    /// <param name="surface">
    ///     サイズ変更アドーナーを設定するデザインサーフェイスを指定します。
    /// </param>
    /// <param name="controls">
    ///     サイズ変更アドーナーを設定するデザイナーコントロールの配列を指定します。
    /// </param>
    public SizeGroupAdorner(Designer designer, UIElement surface, DesignerControl[] controls, string orientation) : base(surface, designer)
    {
        SizeChromeParts parts;

        // Same mapping as for a single control: "WE" for width, "NS" for height, anything else for
        // both.
        if (orientation == "WE")
            parts = SizeChromeParts.Width;
        else if (orientation == "NS")
            parts = SizeChromeParts.Height;
        else
            parts = SizeChromeParts.Width | SizeChromeParts.Height;

        IsClipEnabled = true;

        // A single chrome adorns the surface rather than each control, so one pair of labels shows
        // the combined bounds of all selected controls.
        Visuals.Add(new SizeGroupChrome(controls, parts));
    }
}
