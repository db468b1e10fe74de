using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// A surface control that fits itself when a resize handle is double-clicked.
    /// </summary>
    internal interface IResizeAction
    {
        void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb);
    }

    /// <summary>
    /// A property editor that shows its own text in place of the value's.
    /// </summary>
    public interface IPropertyEditorValueTextReplacement
    {
        string ValueText { get; }
    }
}
