/*
 * Text property editor that asks its base for the title font selection popup; all other behavior
 * comes from TextPropertyEditor.
 */
using Obdenix.Designer.DataModels;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
  public class TitleTextPropertyEditorEditor : TextPropertyEditor
  {
    public TitleTextPropertyEditorEditor()
      : base(new FontSelectionPopupType?(FontSelectionPopupType.Title))
    {
    }
  }
}
