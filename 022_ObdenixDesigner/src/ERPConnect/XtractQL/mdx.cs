/*
 * Plain holder for an MDX query text and its target name, both starting as empty strings.
 */
namespace ERPConnect.XtractQL
{
    public class MDX
    {
        public string Query { get; set; }
        public string Into { get; set; }

        public MDX()
        {
            Query = string.Empty;
            Into = string.Empty;
        }
    }
}
