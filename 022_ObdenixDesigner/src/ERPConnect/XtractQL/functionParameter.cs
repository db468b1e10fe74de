/*
 * Holds one function parameter and splits its identifier into a name and an optional element.
 */
using System.Diagnostics;

namespace ERPConnect.XtractQL
{
    [DebuggerDisplay("Key = {Key}, Name = {Name}, Element = {Element}, Into = {Into}, Scalar = {Scalar}, Table = {Table}, Variable = {Variable}")]
    public class FunctionParameter
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Element { get; set; }
        public string Into { get; set; }
        public string Scalar { get; set; }
        public object Table { get; set; }
        public string Variable { get; set; }

        /// <summary>
        /// Splits on '-': "P" gives Name P and no Element, "P-F" gives Name P and Element F, and
        /// "P-F-X" returns false. Key is stored before the split, so it changes even when false is
        /// returned. A null or empty identifier changes nothing and returns true.
        /// </summary>
        public bool SetNameElementCombination(string identifier)
        {
            if (!string.IsNullOrEmpty(identifier))
            {
                Key = identifier;

                string[] parameterIdentifier = Key.Split('-');
                if (parameterIdentifier.Length == 1)
                {
                    Name = parameterIdentifier[0];
                    Element = null;
                }
                else if (parameterIdentifier.Length == 2)
                {
                    Name = parameterIdentifier[0];
                    Element = parameterIdentifier[1];
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
