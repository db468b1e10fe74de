using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// An item on the design surface that may be selected; its adorners show the selection.
    /// </summary>
    internal interface ISelectable
    {
        bool IsSelected { get; set; }

        /// <summary>
        /// Redraws the selection adorners, as one item of a multiple selection or on its own.
        /// </summary>
        void UpdateSelectionAdorners(bool isMultipleSelection);
    }
}

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// A surface control whose frame shows a title and subtitle in the package's styles; the font
    /// manager calls it when those styles change.
    /// </summary>
    internal interface IShadowFrameControl
    {
        void UpdateTitleFont(StyleInfo titleStyle);

        void UpdateSubtitleFont(StyleInfo subtitleStyle);
    }

    /// <summary>
    /// A control whose text uses a package style; the font manager calls it when the style changes.
    /// </summary>
    internal interface IFontControl
    {
        void UpdateFont(StyleInfo style);
    }
}
