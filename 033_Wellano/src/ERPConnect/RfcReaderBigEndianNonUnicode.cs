/*
 * Reader for big-endian data with single-byte characters. Numbers come from the base class, while
 * trimming and text decoding are handed to a CharReaderNonUnicode built from the given encoding.
 */
namespace ERPConnect
{
    using System.Text;

    internal sealed class RfcReaderBigEndianNonUnicode : RfcReaderBigEndian
    {
        private readonly CharReaderNonUnicode charReader;

        internal unsafe RfcReaderBigEndianNonUnicode(byte* buffer, Encoding encoding)
            : base(buffer)
        {
            this.charReader = new CharReaderNonUnicode(encoding);
        }

        protected override unsafe int TrimEndNul(int sizeInBytes)
        {
            return CharReaderNonUnicode.TrimEndNul(sizeInBytes, this.Buffer);
        }

        protected override unsafe int TrimEndSpace(int sizeInBytes)
        {
            return CharReaderNonUnicode.TrimEndSpace(sizeInBytes, this.Buffer);
        }

        protected override unsafe string ReadCharacter(int sizeInBytes, int sizeTrimmed)
        {
            // The text is decoded at the current cursor before Skip moves it. The whole field
            // width is skipped, trimmed padding included.
            var result = this.charReader.ReadCharacter(sizeTrimmed, this.Buffer);
            this.Skip(sizeInBytes);
            return result;
        }
    }
}
