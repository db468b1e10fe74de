/*
 * Reuses the corner-radius condition editor and its string conversion, but creates the control
 * with AllowSingleValues turned off.
 */
using System.Windows;

namespace Obdenix.Designer.Controls;

class ConditionCornerRadiusEditorSameCorners : ConditionCornerRadiusEditor
{
    protected override CornerRadiusPropertyEditor CreateEditor()
    {
        CornerRadiusPropertyEditor editor = base.CreateEditor();
        editor.AllowSingleValues = false; // -> which means: Editing SingleCorners is disabled!

        return editor;
    }

}
