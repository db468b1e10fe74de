namespace Obdenix.Designer.Core
{
    /// <summary>
    /// One series of a chart binding: the list it comes from, its title and the members that give each point's label
    /// and value.
    /// </summary>
    public class ChartSerie
    {
        public string List { get; set; }

        public string Title { get; set; }

        public string DisplayMember { get; set; }

        public string ValueMember { get; set; }
    }
}
