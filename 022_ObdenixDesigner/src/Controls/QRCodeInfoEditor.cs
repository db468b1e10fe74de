/*
 * Derives from ControlEditorBase; the constructor's only work is the InitializeComponent call that
 * sets up its content.
 */
using System.CodeDom.Compiler;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls
{
	public partial class QRCodeInfoEditor : ControlEditorBase
	{
		public QRCodeInfoEditor()
		{
			this.InitializeComponent();
		}
	}
}
