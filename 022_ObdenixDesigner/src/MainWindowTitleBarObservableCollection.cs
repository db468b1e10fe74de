/*
 * An ObservableCollection<object> with no members of its own.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;
using TextBox = System.Windows.Controls.TextBox;

namespace Obdenix.Designer
{
	public class MainWindowTitleBarObservableCollection : ObservableCollection<object>
	{
	}
}
