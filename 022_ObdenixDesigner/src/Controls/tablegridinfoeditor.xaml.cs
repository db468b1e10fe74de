/*
 * Code-behind for the table grid info editor; it only loads its XAML-defined layout and adds no
 * logic.
 */
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
  /// <summary>
  /// Interaction logic for TableGridInfoEditor.xaml
  /// </summary>
  public partial class TableGridInfoEditor
  {
    public TableGridInfoEditor()
    {
      InitializeComponent();
    }

  }
}
