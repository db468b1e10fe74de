/*
 * A WPF user control that implements IComponentConnector; its constructor only calls
 * InitializeComponent to build the control's content.
 */
using System.CodeDom.Compiler;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls
{
	public partial class LiveTileBoxMultiselectParts : System.Windows.Controls.UserControl, IComponentConnector
	{
		public LiveTileBoxMultiselectParts()
		{
			this.InitializeComponent();
		}
	}
}
