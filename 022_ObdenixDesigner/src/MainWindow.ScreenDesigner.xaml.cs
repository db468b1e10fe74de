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
    // The screen designer, Designer, is declared in MainWindow.xaml (inside DesignerControlContainer).
}
