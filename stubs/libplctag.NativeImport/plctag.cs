// Stand-in for libplctag.NativeImport, which unpacks and loads the native libplctag library. No
// native library ships here; the runtime only sets whether the loader may extract it.
namespace libplctag.NativeImport
{
    public static class plctag
    {
        /// <summary>Whether the loader writes its bundled native library to disk before loading it.</summary>
        public static bool ForceExtractLibrary { get; set; } = true;
    }
}
