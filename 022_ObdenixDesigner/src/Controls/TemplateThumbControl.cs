using Obdenix.Designer.Helpers;
using System;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer.Controls;

/// <summary>
///     テンプレートを使用して外観を定義できるシンプルなコントロールを表します。
/// </summary>
internal abstract class TemplateThumbControl : Thumb
{
    #region プロパティ

    /// <summary>
    ///     ドラッグ処理の制御を無視するか否かを示す値を取得または設定します。
    /// </summary>
    protected bool Ignore { get; set; }

    /// <summary>
    ///     テンプレートが適用済みか否かを示す値を取得します。
    /// </summary>
    protected bool TemplateApplied { get; private set; } = false;

    #endregion

    #region コンストラクタ

    /// <summary>
    ///     <see cref="TemplateThumbControl"/> クラスの新しいインスタンスを初期化します。
    /// </summary>
    public TemplateThumbControl()
    {
        // Subclasses hook in through the Core methods; these wrappers add the CanDrag gate and the
        // logging.
        DragStarted += OnDragStarted;
        DragDelta += OnDragDelta;
        DragCompleted += OnDragCompleted;
    }

    #endregion

    #region UIアップデートメソッド

    /// <summary>
    ///     ビジュアルツリーに変更が発生したとき、アプリケーションコードまたは内部プロセス（レイアウトパスなど）によって呼び出されます。
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Runs only for the first template applied, because TemplateApplied is never reset.
        if (!TemplateApplied)
        {
            InitializeTemplate();

            // Set before UpdateVisual so code running during the update already sees the template
            // as applied.
            TemplateApplied = true;

            UpdateVisual();
        }
    }

    /// <summary>
    ///     テンプレートの初期化を行います。
    /// </summary>
    protected virtual void InitializeTemplate()
    {
    }

    /// <summary>
    ///     UI をアップデートします。
    /// </summary>
    protected virtual void UpdateVisual()
    {
    }

    #endregion

    #region ドラッグ処理メソッド

    /// <summary>
    ///     ドラッグ時の制御を初期化します。
    /// </summary>
    /// <param name="sender">
    ///     イベントを送信したオブジェクトが格納されます。
    /// </param>
    /// <param name="e">
    ///     <see cref="System.Windows.Controls.Primitives.DragStartedEventArgs"/> を受け取ります。
    /// </param>
    protected virtual void OnDragStarted(object sender, DragStartedEventArgs e)
    {
        try
        {
            // CanDrag returns false by default, so a subclass must override it before any drag
            // reaches the Core methods. Ignore then suppresses the rest of the gesture.
            if (!CanDrag())
            {
                Ignore = true;

                return;
            }

            OnDragStartedCore(sender, e);
        }
        catch (Exception exc)
        {
            // Exceptions are logged and swallowed so a failing handler does not escape the drag
            // event.
            LogHelper.Error(exc);
        }
    }

    /// <summary>
    ///     ドラッグ時の制御を行います。
    /// </summary>
    /// <param name="sender">
    ///     イベントを送信したオブジェクトが格納されます。
    /// </param>
    /// <param name="e">
    ///     <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> を受け取ります。
    /// </param>
    protected virtual void OnDragDelta(object sender, DragDeltaEventArgs e)
    {
        try
        {
            if (Ignore)
                return;

            OnDragDeltaCore(sender, e);
        }
        catch (Exception exc)
        {
            LogHelper.Error(exc);
        }
    }

    /// <summary>
    ///     ドラッグ終了時の制御を行います。
    /// </summary>
    /// <param name="sender">
    ///     イベントを送信したオブジェクトが格納されます。
    /// </param>
    /// <param name="e">
    ///     <see cref="System.Windows.Controls.Primitives.DragCompletedEventArgs"/> を受け取ります。
    /// </param>
    protected virtual void OnDragCompleted(object sender, DragCompletedEventArgs e)
    {
        try
        {
            if (!Ignore)
            {
                OnDragCompletedCore(sender, e);
            }
        }
        catch (Exception exc)
        {
            LogHelper.Error(exc);
        }
        finally
        {
            // Reset in finally so the next drag checks CanDrag again, even when the completion
            // logic threw.
            Ignore = false;
        }
    }

    #endregion

    #region オーバーライド可能メソッド

    /// <summary>
    ///     ドラッグが可能か否かを示す値を返します。
    /// </summary>
    /// <returns>
    ///     ドラッグが可能か否か。
    /// </returns>
    protected virtual bool CanDrag()
    {
        return false;
    }

    /// <summary>
    ///     ドラッグ時の制御を初期化するコアロジックをオーバーライドするには、このメソッドをオーバーライドします。
    /// </summary>
    /// <param name="sender">
    ///     イベントを送信したオブジェクトが格納されます。
    /// </param>
    /// <param name="e">
    ///     <see cref="System.Windows.Controls.Primitives.DragStartedEventArgs"/> を受け取ります。
    /// </param>
    protected virtual void OnDragStartedCore(object sender, DragStartedEventArgs e)
    {
    }

    /// <summary>
    ///     ドラッグ時の制御を行うコアロジックをオーバーライドするには、このメソッドをオーバーライドします。
    /// </summary>
    /// <param name="sender">
    ///     イベントを送信したオブジェクトが格納されます。
    /// </param>
    /// <param name="e">
    ///     <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> を受け取ります。
    /// </param>
    protected virtual void OnDragDeltaCore(object sender, DragDeltaEventArgs e)
    {
    }

    /// <summary>
    ///     ドラッグ終了時の制御を行うコアロジックをオーバーライドするには、このメソッドをオーバーライドします。
    /// </summary>
    /// <param name="sender">
    ///     イベントを送信したオブジェクトが格納されます。
    /// </param>
    /// <param name="e">
    ///     <see cref="System.Windows.Controls.Primitives.DragCompletedEventArgs"/> を受け取ります。
    /// </param>
    protected virtual void OnDragCompletedCore(object sender, DragCompletedEventArgs e)
    {
    }

    #endregion
}
