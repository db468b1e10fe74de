
/*
 * Derives from ControlEditorBase and adds nothing beyond initializing its component content when
 * constructed.
 */
namespace Obdenix.Designer.Controls
{
	public partial class LiveTileBoxInfoEditor : ControlEditorBase
	{
		public LiveTileBoxInfoEditor()
		{
			this.InitializeComponent();
		}
	}
}
