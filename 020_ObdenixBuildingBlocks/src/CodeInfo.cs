/*
 * Holds the text a block generated and, for value code, its Order. Text is never null, and the
 * implicit conversions let a generator return a plain string for a statement or a (text, order)
 * tuple for a value.
 */
namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Holds generated code and, for value blocks, its operator order.
    /// </summary>
    public class CodeInfo
    {
        public string Text { get; }
        public Order? Order { get; }

        #region Constructor 

        public CodeInfo()
            : this(null)
        {
        }

        public CodeInfo(string? text)
        {
            this.Text = text ?? string.Empty;
        }

        public CodeInfo(string? text, Order order)
        {
            this.Text = text ?? string.Empty;
            this.Order = order;
        }
        #endregion

        #region Casting operators
        public static implicit operator string(CodeInfo code) => code.Text;
        public static implicit operator CodeInfo(string text) => new CodeInfo(text);
        public static implicit operator CodeInfo((string, Order) tuple) => new CodeInfo(tuple.Item1, tuple.Item2);

        #endregion
    }
}
