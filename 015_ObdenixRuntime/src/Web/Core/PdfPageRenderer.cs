/*
 * Renders one page of an in-memory PDF through the native pdfium library into a BGRA buffer and
 * passes that buffer to PngEncoder, or simply counts the pages. Every native call runs under one
 * static lock, which also guards the one-time library setup in EnsureInitialized. Native handles
 * are released in nested finally blocks in reverse order: bitmap, pin, page, then document.
 */
using System;
using System.Runtime.InteropServices;

namespace Obdenix.Runtime.Web.Core;

internal static class PdfPageRenderer
{
    /// <summary>
    /// Both public methods take this lock before EnsureInitialized, which relies on it because its
    /// flag has no synchronization of its own.
    /// </summary>
    private static readonly object RenderLock = new();
    /// <summary>
    /// The pixel format passed to FPDFBitmap_CreateEx uses 4 bytes per pixel, matching the stride
    /// below and the byte order PngEncoder reads.
    /// </summary>
    private const int FpdfBitmapBgra = 4;
    /// <summary>
    /// Rendering flags are combined below: draw annotations and use LCD-optimized text.
    /// </summary>
    private const int FpdfAnnot = 0x01;
    private const int FpdfLcdText = 0x02;
    private static bool _initialized;

    [DllImport("pdfium", EntryPoint = "FPDF_InitLibrary", CallingConvention = CallingConvention.Cdecl)]
    private static extern void FPDF_InitLibrary();

    /// <summary>
    /// The password is marshalled as an ANSI string; the callers pass null, meaning no password.
    /// </summary>
    [DllImport("pdfium", EntryPoint = "FPDF_LoadMemDocument",
        CallingConvention = CallingConvention.Cdecl,
        BestFitMapping = false, ThrowOnUnmappableChar = true)]
    private static extern IntPtr FPDF_LoadMemDocument(byte[] dataBuf, int size,
        [MarshalAs(UnmanagedType.LPStr)] string password);

    [DllImport("pdfium", EntryPoint = "FPDF_GetPageCount", CallingConvention = CallingConvention.Cdecl)]
    private static extern int FPDF_GetPageCount(IntPtr document);

    [DllImport("pdfium", EntryPoint = "FPDF_LoadPage", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);

    [DllImport("pdfium", EntryPoint = "FPDF_GetPageWidth", CallingConvention = CallingConvention.Cdecl)]
    private static extern double FPDF_GetPageWidth(IntPtr page);

    [DllImport("pdfium", EntryPoint = "FPDF_GetPageHeight", CallingConvention = CallingConvention.Cdecl)]
    private static extern double FPDF_GetPageHeight(IntPtr page);

    [DllImport("pdfium", EntryPoint = "FPDFBitmap_CreateEx", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);

    [DllImport("pdfium", EntryPoint = "FPDFBitmap_FillRect", CallingConvention = CallingConvention.Cdecl)]
    private static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, int color);

    [DllImport("pdfium", EntryPoint = "FPDF_RenderPageBitmap", CallingConvention = CallingConvention.Cdecl)]
    private static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY,
        int sizeX, int sizeY, int rotate, int flags);

    [DllImport("pdfium", EntryPoint = "FPDFBitmap_Destroy", CallingConvention = CallingConvention.Cdecl)]
    private static extern void FPDFBitmap_Destroy(IntPtr bitmap);

    [DllImport("pdfium", EntryPoint = "FPDF_ClosePage", CallingConvention = CallingConvention.Cdecl)]
    private static extern void FPDF_ClosePage(IntPtr page);

    [DllImport("pdfium", EntryPoint = "FPDF_CloseDocument", CallingConvention = CallingConvention.Cdecl)]
    private static extern void FPDF_CloseDocument(IntPtr document);

    public static byte[] RenderPageToPng(byte[] pdfBytes, int requestedPage, int width, int height, string fitMode)
    {
        lock (RenderLock)
        {
            EnsureInitialized();

            IntPtr document = FPDF_LoadMemDocument(pdfBytes, pdfBytes.Length, null);
            if (document == IntPtr.Zero)
                throw new InvalidOperationException("PDF could not be loaded.");

            try
            {
                // A document reporting zero or fewer pages is treated as having one, so the clamp
                // below always has a valid range.
                int pageCount = Math.Max(1, FPDF_GetPageCount(document));
                // requestedPage is 1-based and clamped: 0 or less gives the first page, 9 in a
                // three-page document gives the third, and pageIndex is the 0-based form.
                int pageIndex = Math.Clamp(requestedPage, 1, pageCount) - 1;
                IntPtr page = FPDF_LoadPage(document, pageIndex);
                if (page == IntPtr.Zero)
                    throw new InvalidOperationException($"PDF page {pageIndex + 1} could not be loaded.");

                try
                {
                    // Clamping the page size to at least 1 prevents division by zero in the scale.
                    double pageWidth = Math.Max(1, FPDF_GetPageWidth(page));
                    double pageHeight = Math.Max(1, FPDF_GetPageHeight(page));
                    bool fitWidth = string.Equals(fitMode, "FitWidth", StringComparison.OrdinalIgnoreCase);
                    // Example: a 612 by 792 page drawn into 800 by 600 without FitWidth takes
                    // min(1.307, 0.758) and renders 464 by 600; with FitWidth the scale 1.307
                    // gives 800 by 1035, which is taller than the bitmap.
                    double scale = fitWidth
                        ? width / pageWidth
                        : Math.Min(width / pageWidth, height / pageHeight);
                    int renderWidth = Math.Max(1, (int)Math.Round(pageWidth * scale));
                    int renderHeight = Math.Max(1, (int)Math.Round(pageHeight * scale));
                    // The page is centered horizontally and anchored at the top; in the example
                    // above left is (800 - 464) / 2 = 168.
                    int left = (width - renderWidth) / 2;
                    int top = 0;
                    int stride = width * 4;
                    // The output always has the requested width and height, whatever the page's
                    // aspect ratio.
                    var buffer = new byte[stride * height];
                    // The buffer is pinned so pdfium can write straight into the managed array
                    // through the pointer given to FPDFBitmap_CreateEx; the pin is freed only
                    // after the bitmap is destroyed.
                    var pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    try
                    {
                        IntPtr bitmap = FPDFBitmap_CreateEx(width, height, FpdfBitmapBgra, pinned.AddrOfPinnedObject(), stride);
                        if (bitmap == IntPtr.Zero)
                            throw new InvalidOperationException("PDF bitmap could not be created.");

                        try
                        {
                            // Color 0 leaves the whole canvas transparent; -1, with all bits set,
                            // then paints opaque white under the page area only, so the margins
                            // stay transparent.
                            FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0);
                            FPDFBitmap_FillRect(bitmap, left, top, renderWidth, renderHeight, -1);
                            FPDF_RenderPageBitmap(bitmap, page, left, top, renderWidth, renderHeight, 0, FpdfAnnot | FpdfLcdText);
                        }
                        finally
                        {
                            FPDFBitmap_Destroy(bitmap);
                        }
                    }
                    finally
                    {
                        pinned.Free();
                    }

                    // Encoding happens after the pin is released, and buffer now holds the
                    // rendered pixels.
                    return PngEncoder.EncodeBgra(buffer, width, height);
                }
                finally
                {
                    FPDF_ClosePage(page);
                }
            }
            finally
            {
                FPDF_CloseDocument(document);
            }
        }
    }

    public static int CountPages(byte[] pdfBytes)
    {
        lock (RenderLock)
        {
            EnsureInitialized();
            IntPtr document = FPDF_LoadMemDocument(pdfBytes, pdfBytes.Length, null);
            // Unlike RenderPageToPng, this returns 0 for a document that cannot be loaded instead
            // of throwing, and it reports a negative count as 0.
            if (document == IntPtr.Zero)
                return 0;

            try
            {
                return Math.Max(0, FPDF_GetPageCount(document));
            }
            finally
            {
                FPDF_CloseDocument(document);
            }
        }
    }

    /// <summary>
    /// FPDF_InitLibrary runs once per process; callers must hold RenderLock.
    /// </summary>
    private static void EnsureInitialized()
    {
        if (_initialized)
            return;

        FPDF_InitLibrary();
        _initialized = true;
    }
}
