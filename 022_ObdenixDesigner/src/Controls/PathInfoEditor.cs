/*
 * Derives from ControlEditorBase and adds nothing beyond initializing its component content when
 * constructed.
 */
using System.CodeDom.Compiler;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls
{
	public partial class PathInfoEditor : ControlEditorBase
	{
		public PathInfoEditor()
		{
			this.InitializeComponent();
		}
	}
}
