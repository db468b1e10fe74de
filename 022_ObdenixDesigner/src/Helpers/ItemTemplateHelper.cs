/*
 * Builds XAML text for list item templates. There are three layouts: a Grid with one row per
 * column of a list element, a two-row template with placeholders, and a fixed title-and-summary
 * feed layout. Each method returns the markup as a string.
 */
using Obdenix.Designer.DataModels;
using System.Text;

namespace Obdenix.Designer.Helpers;

internal class ItemTemplateHelper
{
    internal static string GetDefaultTemplate(ListElementInfo source)
    {
        var result = new StringBuilder();
        result.AppendLine("<Grid Margin=\"0,5,0,0\">");
        result.AppendLine("  <Grid.RowDefinitions>");
        // One RowDefinition is written per column, so the row count matches the TextBlocks below.
        foreach (var _ in source.Columns)
            result.AppendLine("    <RowDefinition Height=\"*\" />");

        result.AppendLine("  </Grid.RowDefinitions>");
        var rowIndex = 0;
        foreach (var element in source.Columns)
        {
            // Rows follow column order; for example, columns Name and Price give Row 0 bound to
            // Name and Row 1 bound to Price. The doubled braces produce literal braces, and the
            // column names are inserted unescaped.
            result.AppendFormat(
                    "  <TextBlock Grid.Row=\"{0}\" Text=\"{{Binding {1}}}\" Style=\"{{StaticResource default}}\" />",
                    rowIndex++, element.Name)
                .AppendLine();
        }

        result.AppendLine("</Grid>");
        return result.ToString();
    }

    internal static string GetDefaultTemplateWithoutBinding()
    {
        var result = new StringBuilder();
        result.AppendLine("<Grid Margin=\"0,5,0,0\">");
        result.AppendLine("   <Grid.RowDefinitions>");
        result.AppendLine("      <RowDefinition Height=\"*\" />");
        result.AppendLine("      <RowDefinition Height=\"*\" />");
        result.AppendLine("   </Grid.RowDefinitions>");
        // __REPLACE__ marks where a caller is expected to put a binding path.
        result.AppendLine("   <TextBlock Grid.Row=\"0\" Text=\"{Binding __REPLACE__}\" Style=\"{StaticResource default}\" />");
        result.AppendLine("   <TextBlock Grid.Row=\"1\" Text=\"{Binding __REPLACE__}\" Style=\"{StaticResource default}\" />");
        result.AppendLine("</Grid>");

        return result.ToString();
    }

    internal static string GetFeedStandardTemplate(ListElementInfo source)
    {
        var result = new StringBuilder();
        result.AppendLine("<Grid Margin=\"0,5,0,0\">");
        result.AppendLine("  <Grid.RowDefinitions>");
        result.AppendLine("  <RowDefinition Height=\"Auto\" /> ");
        result.AppendLine("    <RowDefinition Height=\"Auto\" />");
        result.AppendLine("  </Grid.RowDefinitions>");
        // Binds fixed Title and Summary paths. The summary wraps whole words and is capped at a
        // height of 40.
        result.AppendLine("  <TextBlock Grid.Row=\"0\" Text=\"{Binding Title}\" FontSize=\"20\" Foreground=\"SteelBlue\" FontWeight=\"Bold\" /> ");
        result.AppendLine("  <TextBlock Grid.Row=\"1\" Text=\"{Binding Summary}\"  TextWrapping=\"WrapWholeWords\" MaxHeight =\"40\" FontSize =\"15\" Foreground =\"Black\" FontWeight =\"Bold\" />");
        result.AppendLine("</Grid>");

        return result.ToString();
    }

}
