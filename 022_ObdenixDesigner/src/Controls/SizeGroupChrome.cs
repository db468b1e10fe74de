/*
 * Draws one frame around a group of designer controls and labels the group's overall width and
 * height, each label shown or collapsed by the SizeChromeParts flags fixed at construction. On
 * each UpdateVisual the rectangle that ControlHelper.GetControlsRect returns for the controls,
 * relative to the containing surface, is scaled by the designer's zoom to size and place the
 * frame, while the labels show the unscaled size.
 */
using Obdenix.Designer.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

/// <summary>
///     サイズ変更クロームグループ UI を定義します。
/// </summary>
internal class SizeGroupChrome : DesignerGroupChrome
{
    #region プロパティ

    /// <summary>
    ///     サイズ変更クロームのパーツを取得します。
    /// </summary>
    protected SizeChromeParts Parts { get; }

    /// <summary>
    ///     フレームのグリッドを取得または設定します。
    /// </summary>
    protected Grid Frame { get; set; }

    /// <summary>
    ///     [ 幅 ] のグリッドを取得または設定します。
    /// </summary>
    protected Grid WidthGrid { get; set; }

    /// <summary>
    ///     [ 幅 ] のテキストを取得または設定します。
    /// </summary>
    protected TextBlock WidthText { get; set; }

    /// <summary>
    ///     [ 高さ ] のグリッドを取得または設定します。
    /// </summary>
    protected Grid HeightGrid { get; set; }

    /// <summary>
    ///     [ 高さ ] のテキストを取得または設定します。
    /// </summary>
    protected TextBlock HeightText { get; set; }

    #endregion

    #region コンストラクタ

    /// <summary>
    ///     静的な情報を初期化します。
    /// </summary>
    static SizeGroupChrome()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof (SizeGroupChrome),
            new FrameworkPropertyMetadata(typeof (SizeGroupChrome)));
    }


    /// <summary>
    ///     <see cref="SizeGroupChrome"/> クラスの新しいインスタンスを生成します。
    /// </summary>
    /// <param name="controls">
    ///     <see cref="DesignerGroupChrome.Controls"/> を設定します。
    /// </param>
    /// <param name="parts">
    ///     サイズ変更クロームのパーツを指定します。
    /// </param>
    public SizeGroupChrome(DesignerControl[] controls, SizeChromeParts parts) : base(controls)
    {
        Parts = parts;
    }

    #endregion

    #region メソッド

    /// <summary>
    ///     テンプレートの初期化を行います。
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        // All five parts are used in UpdateVisual without null checks, so the template must name
        // its elements Frame, WidthGrid, WidthText, HeightGrid and HeightText.
        Frame = GetTemplateChild("Frame") as Grid;
        WidthGrid = GetTemplateChild("WidthGrid") as Grid;
        WidthText = GetTemplateChild("WidthText") as TextBlock;
        HeightGrid = GetTemplateChild("HeightGrid") as Grid;
        HeightText = GetTemplateChild("HeightText") as TextBlock;
    }

    /// <summary>
    ///     UI をアップデートします。
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        double zoom = ContainingDesigner.ContentScale;

        // Only the frame is scaled by zoom. For example a 200 by 100 rectangle at (10, 20) with
        // ContentScale 1.5 gives a 300 by 150 frame with left and top margins of 15 and 30, while
        // the labels read 200 and 100.
        Rect rect = ControlHelper.GetControlsRect(Controls, ContainingSurface);

        double width = rect.Width * zoom;
        double height = rect.Height * zoom;
        double x = rect.X * zoom;
        double y = rect.Y * zoom;

        Frame.Width = width;
        Frame.Height = height;
        Frame.Margin = new Thickness(x, y, 0, 0);

        // Same flag test as in SizeChrome: a Parts value with both flags shows both labels.
        if ((Parts & SizeChromeParts.Width) == SizeChromeParts.Width)
        {
            WidthGrid.Visibility = Visibility.Visible;
            WidthText.Text = Math.Round(rect.Width).ToString();
        }
        else
        {
            WidthGrid.Visibility = Visibility.Collapsed;
        }
        if ((Parts & SizeChromeParts.Height) == SizeChromeParts.Height)
        {
            HeightGrid.Visibility = Visibility.Visible;
            HeightText.Text = Math.Round(rect.Height).ToString();
        }
        else
        {
            HeightGrid.Visibility = Visibility.Collapsed;
        }
    }

    #endregion


}
