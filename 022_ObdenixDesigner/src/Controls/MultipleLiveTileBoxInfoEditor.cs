/*
 * Derives from MultipleControlEditorBase and adds nothing beyond initializing its component
 * content when constructed.
 */
namespace Obdenix.Designer.Controls
{
	public partial class MultipleLiveTileBoxInfoEditor : MultipleControlEditorBase
	{
		public MultipleLiveTileBoxInfoEditor()
		{
			this.InitializeComponent();
		}
	}
}
