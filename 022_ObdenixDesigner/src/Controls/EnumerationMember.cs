/*
 * Pairs a value with display text; ToString returns that text, or the type name when the text is
 * null.
 */
namespace Obdenix.Designer.Controls
{
    internal class EnumerationMember
    {
        public object Value { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return Description ?? base.ToString();
        }
    }
}
