/*
 * Captures a PNG screenshot as a memory stream and saves a screenshot to file from either a stream
 * or bytes.
 */
using System.IO;

namespace Obdenix.Runtime
{
    public interface IScreenshotManager
    {
        MemoryStream CreatePngScreenshot();

        void SaveScreenshotAsFile(string filePath, MemoryStream str);

        void SaveScreenshotAsFile(string filePath, byte[] bytes);
    }
}
