/*
 * Holds one option string as a row, for binding in an editable list.
 */
namespace Obdenix.Designer
{
    public class StringConstraintRow
    {
        public string Option { get; set; }

        public StringConstraintRow()
        {
        }

        public StringConstraintRow(string option)
        {
            this.Option = option;
        }
    }
}
