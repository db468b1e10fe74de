/*
 * Text property editor whose font selection popup uses the subtitle type.
 */
namespace Obdenix.Designer.Controls;

public class SubtitleFontPropertyEditorEditor : TextPropertyEditor
{
    public SubtitleFontPropertyEditorEditor()
        : base(FontSelectionPopupType.Subtitle)
    {
    }
}
