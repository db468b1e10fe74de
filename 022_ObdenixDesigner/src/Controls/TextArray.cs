namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The characters of a text for a highlighter's scanner; reading before the start or past the end gives '\0'.
    /// </summary>
    internal class TextArray
    {
        private readonly char[] _array;

        public TextArray(char[] array)
        {
            _array = array ?? new char[0];
        }

        public int Length => _array.Length;

        public char this[int index] => index >= 0 && index < _array.Length ? _array[index] : '\0';

        /// <summary>
        /// The text from <paramref name="start"/> to <paramref name="end"/>, both inclusive.
        /// </summary>
        public string Substring(int start, int end)
        {
            if (start < 0)
            {
                start = 0;
            }

            if (end >= _array.Length)
            {
                end = _array.Length - 1;
            }

            return end < start ? string.Empty : new string(_array, start, end - start + 1);
        }
    }

    /// <summary>
    /// Colours a line of code, given the block state the previous line ended in; returns the state this line ends in.
    /// </summary>
    internal interface IHighlighter
    {
        int Highlight(System.Windows.Media.FormattedText text, int previousBlockCode);
    }

    /// <summary>
    /// Redraws a control's content once a resize has finished.
    /// </summary>
    internal interface IResizeUpdate
    {
        void UpdateAfterResizeFinished();
    }

    /// <summary>
    /// Marks a property editor that reads the EditorParameter attribute of its property.
    /// </summary>
    public interface IPropertyEditorParameterSupport
    {
    }
}
