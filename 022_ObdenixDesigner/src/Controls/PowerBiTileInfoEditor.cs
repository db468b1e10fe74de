
/*
 * Derives from ControlEditorBase and adds nothing beyond initializing its component content when
 * constructed.
 */
namespace Obdenix.Designer.Controls
{
	public partial class PowerBiTileInfoEditor : ControlEditorBase
	{
		public PowerBiTileInfoEditor()
		{
			this.InitializeComponent();
		}
	}
}
