// Stand-in for Syncfusion.Pdf.Base (Syncfusion's PDF library; paid licence, not served): a loaded
// PDF document as the viewer takes it. It keeps the bytes and counts the page objects; it parses
// nothing else. No licence logic.
using System.Text;
using System.Text.RegularExpressions;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : IDisposable
    {
        public PdfLoadedDocument(byte[] data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            if (!Encoding.ASCII.GetString(Data, 0, Math.Min(Data.Length, 1024)).Contains("%PDF-"))
                throw new ArgumentException("The data is not a PDF document.", nameof(data));
            PageCount = Regex.Matches(Encoding.Latin1.GetString(Data), @"/Type\s*/Page(?!s)").Count;
        }

        public PdfLoadedDocument(Stream stream) : this(ReadAll(stream)) { }

        public byte[] Data { get; }
        public int PageCount { get; }

        private static byte[] ReadAll(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }


        public void Dispose() { }
    }
}
