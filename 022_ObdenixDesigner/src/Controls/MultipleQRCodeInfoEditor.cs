/*
 * Derives from MultipleControlEditorBase and adds nothing beyond initializing its component
 * content when constructed.
 */
namespace Obdenix.Designer.Controls
{
	public partial class MultipleQRCodeInfoEditor : MultipleControlEditorBase
	{
		public MultipleQRCodeInfoEditor()
		{
			this.InitializeComponent();
		}
	}
}
