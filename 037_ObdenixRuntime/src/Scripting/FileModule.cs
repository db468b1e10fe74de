/*
 * Gives scripts a "file" table that moves resource content in and out as base64 text. Both
 * functions resolve a resource by id through the resource manager after an access check, then
 * block on the resource's asynchronous byte operations. Every failure is logged and rethrown as a
 * ScriptRuntimeException, so the script sees an error. The log then keeps the detail.
 */
namespace Obdenix.Runtime.Scripting
{
    using System;
    using global::MoonSharp.Interpreter;
    using global::MoonSharp.Interpreter.Interop;
    using Obdenix.Common.Logging;
    using System.IO;

    [MoonSharpModule(Namespace = "file")]
    public class FileModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name="readbase64")]
        public static DynValue ReadBase64(ScriptExecutionContext executionContext, CallbackArguments args) 
        {
            // Only the resource id is taken; any other argument count raises.
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'readbase64'");
            }

            var resourceID = args.AsType(0, "readbase64", DataType.String).String;

            RuntimeApplication.Current.CheckAccess(RA.ResourceManager);
            // A missing resource is logged before raising, unlike the argument-count error above,
            // which is only raised.
            var resource = RuntimeApplication.Current.ResourceManager.GetResourceByID(resourceID);
            if (resource == null)
            {
                var msg = $"Resource '{resourceID}' not found";
                Log.Error(msg);
                throw new ScriptRuntimeException(msg);
            }

            byte[] bytes;
            try
            {
                // GetAwaiter().GetResult() blocks the script thread until the read completes and
                // rethrows the original exception rather than an AggregateException, so ex.Message
                // below is the real cause.
                bytes = resource.GetByteArrayDirectlyAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                var msg = $"Failed to read resource '{resourceID}': {ex.Message}";
                Log.Error(ex, msg);
                throw new ScriptRuntimeException(msg);
            }

            // Only null is rejected; an empty array passes and encodes to an empty string.
            if (bytes == null)
            {
                var msg = $"No content available for resource '{resourceID}'";
                Log.Error(msg);
                throw new ScriptRuntimeException(msg);
            }

            Log.Info($"Read {bytes.Length} bytes from resource '{resourceID}'");
            // For example, the bytes 1, 2, 3 produce "AQID".
            return DynValue.NewString(Convert.ToBase64String(bytes));
        }

        [MoonSharpModuleMethod(Name="writebase64")]
        public static DynValue WriteBase64(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Arguments are resource id, target file name and base64 content, in that order.
            if (args.Count != 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'writebase64'");
            }

            var resourceID = args.AsType(0, "writebase64", DataType.String).String;
            var fileName = args.AsType(1, "writebase64", DataType.String).String;
            var base64 = args.AsType(2, "writebase64", DataType.String).String;

            RuntimeApplication.Current.CheckAccess(RA.ResourceManager);
            var resource = RuntimeApplication.Current.ResourceManager.GetResourceByID(resourceID);
            if (resource == null)
            {
                var msg = $"Resource '{resourceID}' not found";
                Log.Error(msg);
                throw new ScriptRuntimeException(msg);
            }

            byte[] bytes;
            try
            {
                // Decoding happens before anything is written, so a malformed string such as one
                // whose length is not a multiple of four leaves the resource untouched.
                bytes = Convert.FromBase64String(base64);
            }
            catch (FormatException fe)
            {
                var msg = $"Invalid base64 string: {fe.Message}";
                Log.Error(fe, msg);
                throw new ScriptRuntimeException(msg);
            }

            // Resolve target path beside the original resource, using the provided file name
            var baseDir = Path.GetDirectoryName(resource.Source) ?? string.Empty;
            // GetFileName drops any directory part, so "a/b/report.csv" becomes "report.csv"
            // before CleanFileName is applied.
            var cleanName = Path.GetFileName(fileName ?? string.Empty).CleanFileName();
            // targetPath is only used in log and error messages; the write itself receives
            // cleanName. When cleanName is empty the messages show the resource's own source path.
            var targetPath = string.IsNullOrEmpty(cleanName)
                ? resource.Source
                : Path.Combine(baseDir, cleanName);

            try
            {
                // The write is handed the cleaned name only, and it blocks like the read does.
                resource.WriteBytesToSourceAsync(cleanName, bytes).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                var msg = $"Failed to write '{targetPath}': {ex.Message}";
                Log.Error(ex, msg);
                throw new ScriptRuntimeException(msg);
            }

            Log.Info($"Wrote {bytes.Length} bytes to '{targetPath}'");
            // Success returns nil; every failure path raises instead.
            return DynValue.Nil;
        }
    }
}
