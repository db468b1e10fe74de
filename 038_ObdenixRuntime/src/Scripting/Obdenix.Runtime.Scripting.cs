/*
 * Declares a contract for looking up a FrameworkElement by its string name.
 */
namespace Obdenix.Runtime.Scripting
{
    internal interface IControlProvider
    {
        System.Windows.FrameworkElement GetControl(string name);
    }
}
