using System.Windows.Data;

namespace Obdenix.Designer.Helpers;

internal static class StringBindingExtensions
{
    /// <summary>
    /// The WPF binding a binding text such as "{Binding Source}" stands for (its Source is the
    /// data element it names); null when the text is no binding.
    /// </summary>
    public static Binding GetBinding(this string text) => BindingHelper.GetBinding(text);
}
