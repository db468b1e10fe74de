/*
 * Derives from MultipleControlEditorBase; the constructor only calls InitializeComponent to set up
 * its content.
 */
using System.CodeDom.Compiler;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls
{
	public partial class MultiplePathInfoEditor : MultipleControlEditorBase
	{
		public MultiplePathInfoEditor()
		{
			this.InitializeComponent();
		}
	}
}
