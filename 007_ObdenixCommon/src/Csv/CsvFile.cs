namespace Obdenix.Common.Csv
{
    /// <summary>
    /// What <see cref="CsvReader"/> does with an empty line.
    /// </summary>
    public enum EmptyLineBehavior
    {
        /// <summary>Return the line as a row with no columns.</summary>
        NoColumns,

        /// <summary>Skip the line.</summary>
        Ignore,

        /// <summary>Stop reading, as at the end of input.</summary>
        EndOfFile
    }

    /// <summary>
    /// Characters shared by the CSV readers: SpecialChars[0] is the delimiter, SpecialChars[1] the quote.
    /// </summary>
    public abstract class CsvFile
    {
        protected char[] SpecialChars = { ',', '"' };

        protected char Delimiter => SpecialChars[0];

        protected char Quote => SpecialChars[1];
    }
}
