/*
 * Code-behind for a multi-selection ellipse editor; its layout comes from markup.
 */
namespace Obdenix.Designer.Controls;

public partial class MultipleEllipseInfoEditor : MultipleControlEditorBase
{
    public MultipleEllipseInfoEditor()
    {
        InitializeComponent();
    }
}
