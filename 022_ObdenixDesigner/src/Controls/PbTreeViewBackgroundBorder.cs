/*
 * Declares an empty Border subtype that differs only by its type.
 */
using System.Windows.Controls;


namespace Obdenix.Designer.Controls;

public class PbTreeViewBackgroundBorder : Border
{
}
