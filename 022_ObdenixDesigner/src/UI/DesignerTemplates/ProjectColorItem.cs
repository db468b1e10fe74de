/*
 * Immutable holder for a color, its count and an optional title.
 */
namespace Obdenix.Designer.UI.DesignerTemplates
{
    internal class ProjectColorItem
    {
        public string Color { get; }
        public int Count { get; }
        public string Title { get; }
        /// <summary>
        /// The constructor never sets Tag and it has no setter, so it stays null.
        /// </summary>
        public string Tag { get; }

        public ProjectColorItem(string color, int count, string title = null)
        {
            Color = color;
            Count = count;
            Title = title;
        }
    }
}
