using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views;
using Obdenix.Designer.Views.Data;
namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : ObdenixWindow
{
    internal ScreenDesigner Designer;

    /// <summary>
    /// The DataContext is assumed to be a MainWindowViewModel. The null-forgiving operator
    /// suppresses the compiler warning, and if the DataContext is another type, this returns null.
    /// </summary>
    internal MainWindowViewModel ViewModel => (base.DataContext as MainWindowViewModel)!;
}
