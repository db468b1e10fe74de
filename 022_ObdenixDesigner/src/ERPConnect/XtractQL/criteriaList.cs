/*
 * Plain holder for a named criteria set with target and variant names and a Hashtable of ranges;
 * the strings start empty and the table starts empty, not null.
 */
using System.Collections;

namespace ERPConnect.XtractQL
{
    public class CriteriaList
    {
        public string Name { get; set; }
        public string Into { get; set; }
        public string Variant { get; set; }
        public Hashtable Ranges { get; set; }

        public CriteriaList()
        {
            Name = string.Empty;
            Into = string.Empty;
            Variant = string.Empty;
            Ranges = new Hashtable();
        }
    }
}
