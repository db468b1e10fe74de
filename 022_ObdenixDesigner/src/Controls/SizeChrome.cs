/*
 * Shows the rounded current width and height of one designer control as labels, each label shown
 * or collapsed by the SizeChromeParts flags fixed at construction. The named template parts are
 * found once in InitializeTemplate, and UpdateVisual then sets each label's visibility and text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
///     サイズ変更クローム UI を定義します。
/// </summary>
internal class SizeChrome : DesignerChrome
{
    #region プロパティ

    /// <summary>
    ///     サイズ変更クロームのパーツを取得します。
    /// </summary>
    protected SizeChromeParts Parts { get; }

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

    /// <summary>
    ///     サイズ変更クロームの対象となるデザイナーコントロールのキャッシュを取得または設定します。
    /// </summary>
    private DesignerControl ControlCache { get; set; }

    #endregion

    #region コンストラクタ

    /// <summary>
    ///     静的な情報を初期化します。
    /// </summary>
    static SizeChrome()
    {
        // Looks up the default style by the SizeChrome type key rather than the base class's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof (SizeChrome),
            new FrameworkPropertyMetadata(typeof (SizeChrome)));
    }


    /// <summary>
    ///     <see cref="SizeChrome"/> クラスの新しいインスタンスを生成します。
    /// </summary>
    /// <param name="control">
    ///     サイズ変更クロームを設定するデザイナーコントロールを指定します。
    /// </param>
    /// <param name="parts">
    ///     サイズ変更クロームのパーツを指定します。
    /// </param>
    public SizeChrome(DesignerControl control, SizeChromeParts parts) : base(control)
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

        // These four parts are read in UpdateVisual without null checks, so the template must
        // contain all of them under these names even when Parts hides one.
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

        // A flag test, so a value carrying both Width and Height shows both labels; for example
        // Parts of Width alone shows the width label and collapses the height grid.
        if ((Parts & SizeChromeParts.Width) == SizeChromeParts.Width)
        {
            WidthGrid.Visibility = Visibility.Visible;
            // Rounded to a whole number for display: an ActualWidth of 120.6 shows as 121.
            // Math.Round rounds halves to even, so 120.5 shows as 120.
            WidthText.Text = Math.Round(Control.ActualWidth).ToString();
        }
        else
        {
            WidthGrid.Visibility = Visibility.Collapsed;
        }
        if ((Parts & SizeChromeParts.Height) == SizeChromeParts.Height)
        {
            HeightGrid.Visibility = Visibility.Visible;
            HeightText.Text = Math.Round(Control.ActualHeight).ToString();
        }
        else
        {
            HeightGrid.Visibility = Visibility.Collapsed;
        }
    }

    #endregion


}
