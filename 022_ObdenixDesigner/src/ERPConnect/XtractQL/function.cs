/*
 * Plain holder for a function call: a name that starts empty and four parameter Hashtables that
 * stay null until assigned.
 */
using System.Collections;

namespace ERPConnect.XtractQL
{
    public class Function
    {
        public string Name { get; set; }

        public Hashtable Exports { get; set; }
        public Hashtable Imports { get; set; }
        public Hashtable Changings { get; set; }
        public Hashtable Tables { get; set; }

        public Function()
        {
            Name = string.Empty;
        }
    }
}
