/*
 * Compiles a zipped package from the command line or in-process. The flow is: check the arguments,
 * unpack the input into a temporary folder, load and decrypt the manifest, the connections and the
 * package JSON, then run the JSON preflight checks on the raw text. Next it runs model validation
 * and runtime checks (element names, scripts, bindings, resource connections, dataflows, layout)
 * under a package override scope. Finally it writes the XML translation into the temporary folder
 * and zips that folder to the output. Each outcome becomes a JSON report with an exit code. The
 * only static state is the flag that registers the block types once.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Obdenix.BuildingBlocks;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ExitPoints;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks.Handlers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using PropertyInfo = System.Reflection.PropertyInfo;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Obdenix.Designer.Core.CommandLine
{
    /// <summary>
    /// Stateless apart from the one-time block-registration flag and its lock. Both entry points,
    /// Run and TryCompilePackageInProcess, share the same private validators, so a change to a
    /// check affects both paths.
    /// </summary>
    internal static class CompilePackageCommandRunner
    {
        /// <summary>
        /// Passed to AttachConsole to attach to the console of the parent process. This is the
        /// Win32 value for "parent process", not a process ID.
        /// </summary>
        private const uint AttachParentProcess = 0xFFFFFFFF;
        /// <summary>
        /// The command-line flags. TryParseArguments and Run compare them case-insensitively, so
        /// "--IN" is accepted like "--in".
        /// </summary>
        private const string CompileFlag = "--compile-package";
        private const string InputFlag = "--in";
        private const string OutputFlag = "--out";
        private const string ErrorsFlag = "--errors";
        private const string WarningsAsErrorsFlag = "--warnings-as-errors";
        private const string PromoteWarningsFlag = "--promote-warnings";
        private const string IncludeStackTraceFlag = "--include-stack-trace";
        private const string OverwriteFlag = "--overwrite";
        private const string HeadlessFlag = "--headless";

        /// <summary>
        /// Pairs a JSON type-name property with the base type its value must resolve to. A value is
        /// looked up as a type in the base type's namespace and must be assignable to that base.
        /// The same table drives three checks: the type-name check, the unknown-property check and
        /// the property-value check.
        /// </summary>
        private static readonly (string PropertyName, Type BaseType)[] TypeNameValidationRules = new[]
        {
            ("ControlTypeName", typeof(ControlInfo)),
            ("ElementTypeName", typeof(DataElementInfo)),
            ("FlowStepTypeName", typeof(FlowStepInfo)),
            ("FlowTriggerTypeName", typeof(FlowTriggerInfo)),
            ("ResourceTypeName", typeof(ResourceInfo)),
            ("WebAuthTypeName", typeof(WebAuthInfo)),
            ("AxisTypeName", typeof(SfChartAxisInfo)),
            ("SeriesTypeName", typeof(SfChartSeriesInfo)),
            ("AppliedStepTypeName", typeof(QueryListElementAppliedStepInfo)),
            ("CommunicationInfoTypeName", typeof(OpcUaListElementCommunicationInfo))
        };

        /// <summary>
        /// Objects at these JSONPaths carry no type-name property. They are checked directly
        /// against a fixed target type for unknown properties and for property values that fail to
        /// deserialize.
        /// </summary>
        private static readonly (string JsonPath, Type TargetType)[] FixedTypeValidationRules = new[]
        {
            ("$.ScreenSize", typeof(ScreenSizeInfo)),
            ("$.Screens[*]", typeof(ScreenInfo))
        };

        /// <summary>
        /// Element type names that are rejected when they appear directly under Data.Elements, each
        /// mapped to the name the error message suggests in its place. Matching is ordinal, so only
        /// the exact spelling triggers the error.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> TopLevelElementTypeReplacements = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [nameof(StringElementInfo)] = nameof(ObdenixStringElementInfo),
            [nameof(NumberElementInfo)] = nameof(ObdenixNumberElementInfo),
            [nameof(BooleanElementInfo)] = nameof(ObdenixBooleanElementInfo),
            [nameof(ListElementInfo)] = nameof(ObdenixListElementInfo)
        };

        /// <summary>
        /// Win32 call used by EnsureConsoleForCompileMode. It fails, and returns false, when the
        /// parent has no console or this process already has one.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(uint dwProcessId);

        /// <summary>
        /// Fallback that creates a new console window when no parent console can be attached.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        /// <summary>
        /// Returns true only if some argument equals the compile flag, ignoring case. A null
        /// argument list gives false because the null-conditional makes the comparison null rather
        /// than true.
        /// </summary>
        public static bool IsCompilePackageMode(IEnumerable<string> args)
        {
            return args?.Any(a => string.Equals(a, CompileFlag, StringComparison.OrdinalIgnoreCase)) == true;
        }

        /// <summary>
        /// Runs the same package validation, preflight, translation and packaging pipeline as the
        /// <c>--compile-package</c> CLI mode, but in-process.
        ///
        /// Returns <c>true</c> if the compilation succeeded; <c>false</c> otherwise, in which case
        /// the caught errors are also returned as a serialized error report string.
        /// </summary>
        public static bool TryCompilePackageInProcess(string inputPath, string outputPath, out string errorsJson, IReadOnlyCollection<string> promoteWarningCategories = null)
        {
            // Kept null until extraction succeeds, so the finally block has nothing to delete when
            // the method returns earlier.
            string tempPackageFolderPath = null;
            errorsJson = null;

            try
            {
                // Unlike RunCore, this path takes raw paths and never goes through
                // TryParseArguments. That is why both paths are normalized with GetFullPath just
                // below before they are compared.
                if (!File.Exists(inputPath))
                {
                    errorsJson = SerializeErrors("Input file not found.", "RUNTIME_FAILURE");
                    return false;
                }

                // Full-path comparison, ignoring case, catches the same file written two ways,
                // such as "pkg.pbmx" and ".\pkg.pbmx". A path that GetFullPath rejects throws, and
                // the outer catch reports it as a runtime failure.
                if (string.Equals(Path.GetFullPath(inputPath), Path.GetFullPath(outputPath), StringComparison.OrdinalIgnoreCase))
                {
                    errorsJson = SerializeErrors("Input and output paths must be different.", "INVALID_ARGUMENTS");
                    return false;
                }

                // There is no overwrite option on this path: an existing output file is always
                // deleted, and that happens before the input is extracted or validated.
                if (File.Exists(outputPath))
                {
                    File.Delete(outputPath);
                }

                // On success, tempPackageFolderPath points at the unpacked copy. Every later read
                // and write, including the final XML, happens inside that folder.
                if (!PackageHelper.TryExtractZipArchiveToTempFolder(inputPath, out tempPackageFolderPath))
                {
                    errorsJson = SerializeErrors("Unable to extract input package.", "RUNTIME_FAILURE");
                    return false;
                }

                // packageJson can be filled even when loading fails, as long as the JSON file was
                // read first. That lets the diagnostics below explain the failure instead of
                // reporting only the generic load error.
                if (!TryLoadPackageForCompile(tempPackageFolderPath, out var package, out var packageJson, out var loadError))
                {
                    // Per-element deserialization errors come first. The broader JSON preflight
                    // runs only when no element-level error was found.
                    var loadMessages = ValidateDataElementDeserialization(packageJson);
                    if (loadMessages.Count == 0)
                    {
                        // Runs the JSON-only checks. An empty result means the raw JSON gave no
                        // explanation, and the plain load error is used instead.
                        loadMessages = RunJsonPreflightForLoadFailure(packageJson);
                    }

                    if (loadMessages.Count > 0)
                    {
                        errorsJson = SerializeErrors(loadMessages);
                        return false;
                    }

                    // Falls back to a generic text when loadError is null.
                    // TryLoadPackageForCompile itself starts the error message as an empty string.
                    errorsJson = SerializeErrors(loadError ?? "Could not load package.", "RUNTIME_FAILURE");
                    return false;
                }

                // --- Preflight validation (same as CLI) ---

                var preflightMessages = RunTypeNamePreflightValidation(packageJson);
                // The top-level element check also fills invalidTypedObjectPaths. The
                // unknown-property and property-value checks below skip those objects, so an
                // element already reported for its type name produces no further errors. This call
                // therefore has to run before those two.
                preflightMessages.AddRange(RunTopLevelDataElementTypeContextValidation(packageJson, out var invalidTypedObjectPaths));
                preflightMessages.AddRange(RunUnknownPropertyPreflightValidation(packageJson, invalidTypedObjectPaths));
                preflightMessages.AddRange(RunFixedTypeUnknownPropertyPreflightValidation(packageJson));
                preflightMessages.AddRange(RunBlocksPreflightValidation(packageJson));
                preflightMessages.AddRange(RunPropertyValuePreflightValidation(packageJson, invalidTypedObjectPaths));
                preflightMessages.AddRange(RunFixedTypePropertyValuePreflightValidation(packageJson));
                // Reads Resources/ScriptFunctionCollection.json from the extracted folder rather
                // than the loaded model. Parse errors in that file surface here, while
                // ReadFunctionScriptCollection silently replaces them with an empty collection.
                preflightMessages.AddRange(RunFunctionScriptParameterTypeValidation(tempPackageFolderPath));

                // Any preflight message stops the compile. Model validation never runs on JSON
                // that already failed these checks.
                if (preflightMessages.Count > 0)
                {
                    errorsJson = SerializeErrors(preflightMessages);
                    return false;
                }

                // --- Package validation ---

                ResolveSharedResourceReferences(package);
                // Merges the bundled function scripts into the package before validation, so
                // scripts that call them can be validated.
                EnsureBuiltInFunctionScripts(package);

                // The override scope lasts until the using block ends. Validation, runtime checks
                // and XML translation all run inside it, and it is disposed even when an early
                // return or an exception leaves the block.
                using (ObdenixProject.BeginPackageOverride(package))
                {
                    // Only Errors stop the compile here. This path has no warnings-as-errors
                    // option, so validation warnings are dropped.
                    var validation = PackageHelper.ValidatePackage(package);
                    if (validation.Errors.Count > 0)
                    {
                        // Maps validation results to report messages. SourceType here comes from
                        // Source.ToString(), while ToReportMessage in the CLI path uses the
                        // source's type name.
                        errorsJson = SerializeErrors(validation.Errors
                            .Select(m => new CompilePackageReportMessage
                            {
                                Type = m.Type.ToString(),
                                Code = m.Code ?? string.Empty,
                                Message = m.Message ?? string.Empty,
                                SourceType = m.Source?.ToString() ?? string.Empty
                            })
                            .ToList());
                        return false;
                    }

                    // --- Runtime validation (same as CLI) ---

                    var failureMessages = new List<CompilePackageReportMessage>();
                    // Every runtime check runs and their messages are combined, so one report
                    // lists all problems rather than stopping at the first one.
                    failureMessages.AddRange(RunElementNameValidation(package));
                    failureMessages.AddRange(RunScriptPreflightValidation(package));
                    failureMessages.AddRange(RunBindingValidation(package));
                    failureMessages.AddRange(RunResourceConnectionValidation(package));
                    // Dataflow validation actually runs each query element's script steps, so it
                    // can take noticeably longer than the other checks.
                    failureMessages.AddRange(RunDataflowValidation(package));

                    // Layout findings are included only when the caller asks for the LAYOUT
                    // category, ignoring case. When included, they always count as errors because
                    // promoteToError is true.
                    if (promoteWarningCategories != null && promoteWarningCategories.Contains("LAYOUT", StringComparer.OrdinalIgnoreCase))
                    {
                        failureMessages.AddRange(RunLayoutValidation(packageJson, promoteToError: true));
                    }

                    // Any runtime-check message, or any promoted layout finding, fails the
                    // compile.
                    if (failureMessages.Count > 0)
                    {
                        errorsJson = SerializeErrors(failureMessages);
                        return false;
                    }

                    // --- Translation + packaging ---

                    var xml = package.ToXml();
                    // The XML goes into the temporary folder next to the extracted files, so the
                    // zip step below picks it up.
                    var xmlPath = Path.Combine(tempPackageFolderPath, "Obdenix.xml");
                    // If the manifest has a key, the XML is encrypted and signed with it.
                    // Otherwise it is written as plain text.
                    if (!string.IsNullOrWhiteSpace(package.Manifest?.Key))
                    {
                        CryptoHelper.EncryptAndSignTextToFile(xml, xmlPath, package.Manifest.Key);
                    }
                    else
                    {
                        File.WriteAllText(xmlPath, xml);
                    }

                    // Creates the output's parent directory. A bare file name has no directory
                    // part, and then nothing is created.
                    EnsureOutputDirectory(outputPath);
                    // Zips the whole temporary folder, so every extracted file goes into the
                    // output along with the new XML.
                    ZipFileHelper.CreateFromDirectory(tempPackageFolderPath, outputPath, CompressionLevel.Optimal);
                }

                // On success errorsJson stays null. No success report is produced on this path.
                return true;
            }
            catch (Exception ex)
            {
                // Turns any unexpected exception into a one-message report, keeping only the
                // exception message and no stack trace.
                errorsJson = SerializeErrors("Unhandled exception: " + ex.Message, "RUNTIME_FAILURE");
                return false;
            }
            finally
            {
                // Runs on every exit path. Deleting is best-effort, and a null path is ignored.
                TryDeleteDirectory(tempPackageFolderPath);
            }
        }

        /// <summary>
        /// Convenience overload for callers that only need the success flag. The error report is
        /// discarded and no warning categories are promoted.
        /// </summary>
        public static bool TryCompilePackageInProcess(string inputPath, string outputPath)
        {
            return TryCompilePackageInProcess(inputPath, outputPath, out _, null);
        }

        /// <summary>
        /// Runs <see cref="TryCompilePackageInProcess(string, string, out string, IReadOnlyCollection{string})"/> on a dedicated
        /// single-threaded-apartment (STA) background thread, if the calling thread is not already an STA thread.
        /// </summary>
        public static bool TryCompilePackageInProcessStaThread(string inputPath, string outputPath, out string errorsJson, IReadOnlyCollection<string> promoteWarningCategories = null)
        {
            // Runs inline when the caller is already STA. This avoids an extra thread and keeps
            // the caller's thread for the whole compile.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                return TryCompilePackageInProcess(inputPath, outputPath, out errorsJson, promoteWarningCategories);
            }

            // The lambda captures these locals, and they are read only after Join. The worker's
            // writes are therefore complete before the caller uses them.
            var success = false;
            string localErrors = null;
            Exception threadException = null;

            // TryCompilePackageInProcess catches its own exceptions. This catch only covers
            // anything that still escapes it, so it can be rethrown on the calling thread.
            var staThread = new Thread(() =>
            {
                try
                {
                    success = TryCompilePackageInProcess(inputPath, outputPath, out localErrors, promoteWarningCategories);
                }
                catch (Exception ex)
                {
                    threadException = ex;
                }
            });

            // The apartment state has to be set before Start. Setting it on a running thread is
            // not allowed.
            staThread.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive if the application exits
            // while the compile runs.
            staThread.IsBackground = true;
            staThread.Start();
            // Join blocks the calling thread until the compile finishes, so from the caller's side
            // this method is still synchronous.
            staThread.Join();

            // Rethrows the worker's exception on the calling thread, so failures are not lost on
            // the worker.
            if (threadException != null)
            {
                throw threadException;
            }

            // The out parameter can only be assigned on this thread, so the worker writes a local
            // copy that is handed over here.
            errorsJson = localErrors;
            return success;
        }

        /// <summary>
        /// Wraps one message and its code as a single Error entry.
        /// </summary>
        private static string SerializeErrors(string message, string code)
        {
            return SerializeErrors(new List<CompilePackageReportMessage>
            {
                new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = code,
                    Message = message,
                    SourceType = string.Empty
                }
            });
        }

        /// <summary>
        /// Builds the JSON report used by the in-process path. Every report from here has Success
        /// false and the ValidationFailed exit code, even when the message code is RUNTIME_FAILURE.
        /// </summary>
        private static string SerializeErrors(List<CompilePackageReportMessage> messages)
        {
            // The summary counts every message passed in. For example, three messages give
            // "Compilation failed with 3 error(s).".
            var report = new CompilePackageReport
            {
                Success = false,
                ExitCode = (int)CompilePackageExitCode.ValidationFailed,
                Summary = $"Compilation failed with {messages.Count} error(s).",
                TimestampUtc = DateTimeOffset.UtcNow,
                Messages = messages
            };

            // Indented JSON. Message properties marked to ignore nulls, such as Category, Script
            // and StackTrace, are left out when they are null.
            return JsonConvert.SerializeObject(report, Formatting.Indented);
        }

        /// <summary>
        /// Used after a load failure to explain it from the raw JSON. The block check and the
        /// function-script file check are left out of this list; the block check deserializes the
        /// package itself.
        /// </summary>
        private static List<CompilePackageReportMessage> RunJsonPreflightForLoadFailure(string inputJson)
        {
            var messages = new List<CompilePackageReportMessage>();
            // Null or blank JSON means the JSON file was never read, as when Manifest.xml or the
            // JSON file is missing. There is nothing to inspect then.
            if (string.IsNullOrWhiteSpace(inputJson))
            {
                return messages;
            }

            // If a check throws, for example because the JSON does not parse, messages added by
            // the checks that already finished are kept. Later checks are skipped.
            try
            {
                messages.AddRange(RunTypeNamePreflightValidation(inputJson));
                messages.AddRange(RunTopLevelDataElementTypeContextValidation(inputJson, out var invalidTypedObjectPaths));
                messages.AddRange(RunUnknownPropertyPreflightValidation(inputJson, invalidTypedObjectPaths));
                messages.AddRange(RunFixedTypeUnknownPropertyPreflightValidation(inputJson));
                messages.AddRange(RunPropertyValuePreflightValidation(inputJson, invalidTypedObjectPaths));
                messages.AddRange(RunFixedTypePropertyValuePreflightValidation(inputJson));
            }
            catch
            {
                // Keep the original load failure as the primary message.
            }

            // An empty list tells the caller to report the original load error.
            return messages;
        }

        /// <summary>
        /// CLI entry point. It returns the process exit code: 0 success, 2 validation failed, 3
        /// runtime failure, 64 invalid arguments.
        /// </summary>
        public static int Run(string[] args)
        {
            // A null array is treated as no arguments. It then fails parsing with "Missing
            // required argument '--compile-package'".
            var argv = args ?? Array.Empty<string>();
            // Headless is checked before parsing because it decides whether a console is attached
            // at all, even for an argument error.
            var isHeadless = argv.Any(a => a.Equals(HeadlessFlag, StringComparison.OrdinalIgnoreCase));

            // Without headless, the process gets a console for its output and waits for Enter at
            // the end.
            if (!isHeadless)
            {
                EnsureConsoleForCompileMode();
            }

            // The errors path comes back even when parsing fails, as long as it was read before
            // the bad argument. That lets the invalid-arguments report go to the requested file.
            if (!TryParseArguments(argv, out var options, out var argumentError, out var errorsReportPathForInvalidArguments))
            {
                // The report has no options because parsing failed, so the input and output paths
                // in it are empty.
                var invalidArgumentsReport = CreateInvalidArgumentsReport(argumentError);
                // A null path sends the report to standard error, since the report's Success flag
                // is false.
                WriteReport(errorsReportPathForInvalidArguments, invalidArgumentsReport);

                // The usage text is also part of the report, but it goes to standard error as well
                // so a person at the console can see it.
                WriteToStandardError(argumentError + Environment.NewLine + GetUsageText());
                return (int)CompilePackageExitCode.InvalidArguments;
            }

            // RunCore does all further reporting itself and only returns the exit code.
            var exitCode = RunCore(options);
            // Headless runs skip this prompt. Otherwise ReadLine would block an unattended caller.
            if (!isHeadless)
            {
                WriteProgress($"Compile finished with exit code {exitCode}. Press Enter to close.");
                // Keeps a newly allocated console window open until the user presses Enter.
                Console.ReadLine();
            }

            return exitCode;
        }

        /// <summary>
        /// Failures are swallowed. Later console writes have their own try/catch, so a missing
        /// console only loses output.
        /// </summary>
        private static void EnsureConsoleForCompileMode()
        {
            try
            {
                // Tries the parent's console first, so output appears in the shell that started
                // the process. It allocates a new console only if that fails.
                if (!AttachConsole(AttachParentProcess))
                {
                    // The result of AllocConsole is not checked. If it fails, the stream setup
                    // below may throw, and the catch ignores that.
                    AllocConsole();
                }

                // Reopens the standard streams after attaching. The original Console writers may
                // have been created before a console existed.
                var stdout = Console.OpenStandardOutput();
                var stderr = Console.OpenStandardError();
                // UTF-8 without a byte-order mark, so the JSON report written to stdout or stderr
                // starts with no BOM bytes.
                var utf8 = new UTF8Encoding(false);
                var outWriter = new StreamWriter(stdout, utf8) { AutoFlush = true };
                var errWriter = new StreamWriter(stderr, utf8) { AutoFlush = true };
                // AutoFlush on both writers makes progress lines and reports appear at once, even
                // if the process exits or blocks on ReadLine.
                Console.SetOut(outWriter);
                Console.SetError(errWriter);
            }
            catch
            {
                // Console setup is best-effort.
            }
        }

        /// <summary>
        /// Runs the full CLI pipeline on parsed options. Each failure point writes a report to the
        /// errors path, or to the console, plus a short line on stderr, and returns its exit code.
        /// Reaching the end writes a success report.
        /// </summary>
        private static int RunCore(CompilePackageCommandOptions options)
        {
            // Null until extraction, so the finally block skips cleanup when an argument check
            // fails first.
            string tempPackageFolderPath = null;

            try
            {
                // The paths are already full paths from TryParseArguments, so a plain comparison
                // ignoring case is enough below.
                if (!File.Exists(options.InputPath))
                {
                    var message = $"Input package file does not exist: '{options.InputPath}'.";
                    var argumentFailureReport = CreateInvalidArgumentsReport(message, options);
                    WriteReport(options.ErrorsPath, argumentFailureReport);

                    WriteToStandardError(message);
                    return (int)CompilePackageExitCode.InvalidArguments;
                }

                // Prevents the output from overwriting the input it is read from.
                if (string.Equals(options.InputPath, options.OutputPath, StringComparison.OrdinalIgnoreCase))
                {
                    var message = "Input and output paths must be different.";
                    var argumentFailureReport = CreateInvalidArgumentsReport(message, options);
                    WriteReport(options.ErrorsPath, argumentFailureReport);

                    WriteToStandardError(message);
                    return (int)CompilePackageExitCode.InvalidArguments;
                }

                // The errors path is optional. Without it, every report goes to the console.
                if (!string.IsNullOrWhiteSpace(options.ErrorsPath))
                {
                    // An errors path equal to the output or input is refused. These reports go to
                    // the console (null path) so the conflicting file is never written.
                    // GetSafeReportPath already returns null for such paths during parsing, so
                    // this is a second guard.
                    if (string.Equals(options.ErrorsPath, options.OutputPath, StringComparison.OrdinalIgnoreCase))
                    {
                        var message = "Errors report path must be different from output path.";
                        var argumentFailureReport = CreateInvalidArgumentsReport(message, options);
                        // Null here means the report goes to the console instead of the
                        // conflicting path.
                        WriteReport(null, argumentFailureReport);

                        WriteToStandardError(message);
                        return (int)CompilePackageExitCode.InvalidArguments;
                    }

                    // Same guard for the input file, which would otherwise be replaced by the
                    // report.
                    if (string.Equals(options.ErrorsPath, options.InputPath, StringComparison.OrdinalIgnoreCase))
                    {
                        var message = "Errors report path must be different from input path.";
                        var argumentFailureReport = CreateInvalidArgumentsReport(message, options);
                        WriteReport(null, argumentFailureReport);

                        WriteToStandardError(message);
                        return (int)CompilePackageExitCode.InvalidArguments;
                    }
                }

                // An existing output is replaced only when --overwrite was given. Without it the
                // run stops before any extraction.
                if (File.Exists(options.OutputPath) && !options.Overwrite)
                {
                    var message = $"Output file already exists: '{options.OutputPath}'. Use '{OverwriteFlag}' to replace it.";
                    var argumentFailureReport = CreateInvalidArgumentsReport(message, options);
                    WriteReport(options.ErrorsPath, argumentFailureReport);

                    WriteToStandardError(message);
                    return (int)CompilePackageExitCode.InvalidArguments;
                }

                // Creates the output folder before the expensive steps, so a path that cannot be
                // created fails early through the outer catch.
                EnsureOutputDirectory(options.OutputPath);

                WriteProgress("Extracting input package...");
                // An extraction failure is a runtime failure (exit code 3), not a validation
                // failure.
                if (!PackageHelper.TryExtractZipArchiveToTempFolder(options.InputPath, out tempPackageFolderPath))
                {
                    var message = $"Unable to extract input package: '{options.InputPath}'.";
                    var runtimeFailureReport = CreateRuntimeFailureReport(message, null, options);
                    WriteReport(options.ErrorsPath, runtimeFailureReport);

                    WriteToStandardError(message);
                    return (int)CompilePackageExitCode.RuntimeFailure;
                }

                WriteProgress("Loading package model...");
                // On failure, three explanations are tried in order: element deserialization
                // errors, then JSON preflight errors, then the raw load error.
                if (!TryLoadPackageForCompile(tempPackageFolderPath, out var package, out var packageJson, out var loadError))
                {
                    // Element-level deserialization errors are reported with the ValidationFailed
                    // code because they point at specific content in the package.
                    var dataElementDeserializationMessages = ValidateDataElementDeserialization(packageJson);
                    if (dataElementDeserializationMessages.Count > 0)
                    {
                        var message = $"Package deserialization failed with {dataElementDeserializationMessages.Count} error(s).";
                        var report = CreatePreflightFailureReport(message, options, dataElementDeserializationMessages);
                        WriteReport(options.ErrorsPath, report);

                        WriteToStandardError(message);
                        return (int)CompilePackageExitCode.ValidationFailed;
                    }

                    // Reached only when no element failed on its own. The JSON-only preflight may
                    // still find type-name, unknown-property or value problems.
                    var loadFallbackMessages = RunJsonPreflightForLoadFailure(packageJson);
                    if (loadFallbackMessages.Count > 0)
                    {
                        var message = $"Preflight validation failed with {loadFallbackMessages.Count} error(s).";
                        var report = CreatePreflightFailureReport(message, options, loadFallbackMessages);
                        WriteReport(options.ErrorsPath, report);

                        WriteToStandardError(message);
                        return (int)CompilePackageExitCode.ValidationFailed;
                    }

                    // No diagnostic found anything, so the load error itself is reported, as a
                    // runtime failure.
                    var runtimeFailureReport = CreateRuntimeFailureReport(loadError, null, options);
                    WriteReport(options.ErrorsPath, runtimeFailureReport);

                    WriteToStandardError(loadError);
                    return (int)CompilePackageExitCode.RuntimeFailure;
                }

                WriteProgress("Running preflight validation...");
                List<CompilePackageReportMessage> preflightMessages;
                // Unlike the in-process path, exceptions thrown inside preflight, such as JSON
                // that does not parse, are caught here and reported as a runtime failure with the
                // exception attached.
                try
                {
                    preflightMessages = RunTypeNamePreflightValidation(packageJson);
                    var topLevelDataElementTypeContextMessages = RunTopLevelDataElementTypeContextValidation(packageJson, out var invalidTypedObjectPaths);
                    preflightMessages.AddRange(topLevelDataElementTypeContextMessages);
                    preflightMessages.AddRange(RunUnknownPropertyPreflightValidation(packageJson, invalidTypedObjectPaths));
                    preflightMessages.AddRange(RunFixedTypeUnknownPropertyPreflightValidation(packageJson));
                    preflightMessages.AddRange(RunBlocksPreflightValidation(packageJson));
                    preflightMessages.AddRange(RunPropertyValuePreflightValidation(packageJson, invalidTypedObjectPaths));
                    preflightMessages.AddRange(RunFixedTypePropertyValuePreflightValidation(packageJson));
                    preflightMessages.AddRange(RunFunctionScriptParameterTypeValidation(tempPackageFolderPath));
                }
                catch (Exception ex)
                {
                    // The original exception goes into the report, including its stack trace when
                    // --include-stack-trace was given.
                    var message = "Unable to parse or inspect input JSON during preflight validation.";
                    var runtimeFailureReport = CreateRuntimeFailureReport(message, ex, options);
                    WriteReport(options.ErrorsPath, runtimeFailureReport);

                    WriteToStandardError(message);
                    return (int)CompilePackageExitCode.RuntimeFailure;
                }

                // Preflight messages are all errors. Any of them stops the run with exit code 2.
                if (preflightMessages.Count > 0)
                {
                    var message = $"Preflight validation failed with {preflightMessages.Count} error(s).";
                    var preflightFailureReport = CreatePreflightFailureReport(message, options, preflightMessages);
                    WriteReport(options.ErrorsPath, preflightFailureReport);

                    WriteToStandardError(message);
                    return (int)CompilePackageExitCode.ValidationFailed;
                }

                WriteProgress("Resolving resource references...");
                // Both steps change the loaded package model before validation. They run after
                // preflight, which only reads the raw JSON.
                ResolveSharedResourceReferences(package);
                // Adds or refreshes the bundled function scripts, so script validation can see
                // them.
                EnsureBuiltInFunctionScripts(package);

                // The override scope covers validation, all runtime checks and XML translation,
                // and ends when the using block exits.
                using (ObdenixProject.BeginPackageOverride(package))
                {
                    WriteProgress("Validating package...");
                    // Kept for the success report and the runtime-failure report, which both copy
                    // its messages.
                    var validationMessages = PackageHelper.ValidatePackage(package);
                    var hasErrorMessages = validationMessages.Errors.Count > 0;
                    // Warnings fail the run only with --warnings-as-errors. Otherwise they are
                    // carried into the success report.
                    var hasWarningMessages = options.WarningsAsErrors && validationMessages.Warnings.Count > 0;
                    if (hasErrorMessages || hasWarningMessages)
                    {
                        // The summary names warnings only when they alone caused the failure. With
                        // errors present it just says "Validation failed.".
                        var message = hasWarningMessages && !hasErrorMessages
                            ? "Validation failed because warnings are treated as errors."
                            : "Validation failed.";
                        var validationFailureReport = CreateValidationFailureReport(message, options, validationMessages);
                        WriteReport(options.ErrorsPath, validationFailureReport);

                        WriteToStandardError(message);
                        return (int)CompilePackageExitCode.ValidationFailed;
                    }

                    WriteProgress("Validating element names...");
                    // Each check runs separately behind a progress line, and the results are
                    // combined afterwards. A slow step such as dataflows is visible on the console
                    // while it runs.
                    var elementNameMessages = RunElementNameValidation(package);

                    WriteProgress("Validating scripts...");
                    var scriptPreflightMessages = RunScriptPreflightValidation(package);

                    WriteProgress("Validating bindings...");
                    var bindingValidationMessages = RunBindingValidation(package);

                    WriteProgress("Validating resource connections...");
                    var resourceConnectionMessages = RunResourceConnectionValidation(package);

                    WriteProgress("Validating dataflows...");
                    var dataflowValidationMessages = RunDataflowValidation(package);

                    WriteProgress("Validating layout...");
                    // Layout findings become errors under --warnings-as-errors or when LAYOUT is
                    // among the promoted categories, ignoring case. Otherwise they stay warnings.
                    var treatLayoutAsError = options.WarningsAsErrors || options.PromoteWarnings.Contains("LAYOUT", StringComparer.OrdinalIgnoreCase);
                    // Layout validation always runs. Only whether its findings block the compile
                    // depends on the flag above.
                    var layoutValidationMessages = RunLayoutValidation(packageJson, promoteToError: treatLayoutAsError);

                    // Combines the runtime checks in a fixed order: element names, scripts,
                    // bindings, resource connections, dataflows, then layout if promoted.
                    var failureMessages = new List<CompilePackageReportMessage>();
                    failureMessages.AddRange(elementNameMessages);
                    failureMessages.AddRange(scriptPreflightMessages);
                    failureMessages.AddRange(bindingValidationMessages);
                    failureMessages.AddRange(resourceConnectionMessages);
                    failureMessages.AddRange(dataflowValidationMessages);
                    // Non-promoted layout warnings are kept out of the failure list and added to
                    // the success report further down.
                    if (treatLayoutAsError)
                    {
                        failureMessages.AddRange(layoutValidationMessages);
                    }

                    if (failureMessages.Count > 0)
                    {
                        var message = $"Validation failed with {failureMessages.Count} error(s).";
                        var failureReport = CreatePreflightFailureReport(message, options, failureMessages);
                        WriteReport(options.ErrorsPath, failureReport);

                        WriteToStandardError(message);
                        return (int)CompilePackageExitCode.ValidationFailed;
                    }

                    // Translation and packaging get their own catch, so a failure here becomes a
                    // runtime failure that still carries the validation messages.
                    try
                    {
                        WriteProgress("Compiling to XML...");
                        var xml = package.ToXml();
                        var xmlPath = Path.Combine(tempPackageFolderPath, "Obdenix.xml");
                        WriteProgress("Updating package XML...");
                        // With a manifest key, the XML file is encrypted and signed. Without one
                        // it is stored as plain text.
                        if (!string.IsNullOrWhiteSpace(package.Manifest?.Key))
                        {
                            CryptoHelper.EncryptAndSignTextToFile(xml, xmlPath, package.Manifest.Key);
                        }
                        else
                        {
                            File.WriteAllText(xmlPath, xml);
                        }

                        WriteProgress("Writing output package...");
                        // Zips the entire temporary folder, including the new XML, to the output
                        // path.
                        ZipFileHelper.CreateFromDirectory(tempPackageFolderPath, options.OutputPath, CompressionLevel.Optimal);
                    }
                    catch (Exception ex)
                    {
                        // The validation messages are passed along, so warnings found earlier are
                        // not lost from the report.
                        var runtimeFailureReport = CreateRuntimeFailureReport("Unable to compile package to XML and write output package.", ex, options, validationMessages);
                        WriteReport(options.ErrorsPath, runtimeFailureReport);

                        WriteToStandardError("Unable to compile package to XML and write output package.");
                        return (int)CompilePackageExitCode.RuntimeFailure;
                    }

                    // The success report lists validation warnings, then an OUTPUT_WRITTEN info
                    // message.
                    var successReport = CreateSuccessReport(options, validationMessages);
                    // Layout warnings are added only when they were not treated as errors. When
                    // they were, the run had already failed unless there were none.
                    if (!treatLayoutAsError)
                    {
                        successReport.Messages.AddRange(layoutValidationMessages);
                    }

                    // The success report also goes to the errors path when one is given. Otherwise
                    // it goes to standard output because Success is true.
                    WriteReport(options.ErrorsPath, successReport);

                    WriteProgress("Done.");
                    return (int)CompilePackageExitCode.Success;
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled above, including exceptions from argument checks,
                // directory creation and the load helpers.
                var unhandledFailureReport = CreateRuntimeFailureReport("Unhandled exception while running compile-package command.", ex, options);
                WriteReport(options.ErrorsPath, unhandledFailureReport);

                WriteToStandardError($"Unhandled exception while running compile-package command. {ex.Message}");
                return (int)CompilePackageExitCode.RuntimeFailure;
            }
            finally
            {
                // The temporary folder is removed on every path, including after the success
                // report.
                TryDeleteDirectory(tempPackageFolderPath);
            }
        }

        /// <summary>
        /// Loads a package from an extracted folder. The steps are: read the manifest, read the
        /// optional connections, read the JSON and decrypt it if a key is set, pass both through
        /// version-dependent upgrade hooks, then deserialize and attach the manifest, connections
        /// and function scripts. It returns false with a message instead of throwing.
        /// </summary>
        private static bool TryLoadPackageForCompile(string tempPackageFolderPath, out PackageInfo package, out string packageJson, out string errorMessage)
        {
            package = null;
            // packageJson is assigned as soon as the file is read, so callers can inspect the JSON
            // even when a later step fails.
            packageJson = null;

            // Starts as an empty string rather than null. The in-process caller's "?? Could not
            // load package." fallback therefore only applies if something sets it to null.
            errorMessage = string.Empty;

            // A null folder becomes an empty base, so the path is just "Manifest.xml" relative to
            // the working directory, and normally missing.
            var manifestPath = Path.Combine(tempPackageFolderPath ?? string.Empty, "Manifest.xml");
            if (!File.Exists(manifestPath))
            {
                errorMessage = $"Manifest file is missing in package: '{manifestPath}'.";
                return false;
            }

            // The package JSON file is required. The connections file below is optional.
            var packagePath = Path.Combine(tempPackageFolderPath ?? string.Empty, "Obdenix.json");
            if (!File.Exists(packagePath))
            {
                errorMessage = $"Obdenix.json is missing in package: '{packagePath}'.";
                return false;
            }

            try
            {
                var manifestXml = File.ReadAllText(manifestPath);
                // The manifest text goes through a hook before it is parsed, so the hook can
                // rewrite it first.
                manifestXml = PackageLoadingExitPoints.BeforeDeserializingManifest(manifestXml);
                var manifest = ManifestInfo.FromXml(manifestXml);

                // A version that cannot be parsed is set to null, and null passes both upgrade
                // gates below. A package with an unknown version therefore gets every migration
                // step.
                if (!ProductVersion.TryParse(manifest?.CreatedDesignerVersion, out var fromVersion))
                {
                    fromVersion = null;
                }

                // No connections file gives an empty string, which still goes through the decrypt
                // hook before the blank check.
                var connectionsPath = Path.Combine(tempPackageFolderPath, "Connections.pbcx");
                var connectionsJson = File.Exists(connectionsPath) ? File.ReadAllText(connectionsPath) : string.Empty;

                connectionsJson = PackageLoadingExitPoints.BeforeDecryptingConnections(connectionsJson, fromVersion);
                // Blank connection text gives null connections, and an empty JSON object is used
                // in their place further down.
                var connections = connectionsJson.IsNullOrWhiteSpace() ? null : JsonHelper.DeserializeConnections(connectionsJson);
                // Called even when connections is null. It receives the manifest key and the
                // folder as well as the version.
                PackageLoadingExitPoints.AfterDecryptingConnections(connections, manifest?.Key, tempPackageFolderPath, fromVersion);

                // Raw text is the default. It is replaced only when there is a key and decryption
                // plus validation succeed, so a failed decryption silently leaves the raw file
                // content.
                packageJson = File.ReadAllText(packagePath);
                if (!string.IsNullOrWhiteSpace(manifest?.Key) &&
                    CryptoHelper.DecryptAndValidateFromFile(packagePath, manifest.Key, out var decryptedPackageJson))
                {
                    packageJson = decryptedPackageJson;
                }

                // The connections are turned into a mutable JSON object. The hooks below can add
                // connections to it, for example ones taken out of the package JSON.
                var connectionsJToken = connections != null
                    ? JObject.Parse(JsonHelper.SerializeConnections(connections))
                    : new JObject();
                // Both hooks can rewrite the package JSON and the connections token, so this order
                // decides which connections exist before deserialization.
                packageJson = PackageLoadingExitPoints.BeforeDeserializingPackageJson(packageJson, fromVersion, connectionsJToken);
                packageJson = PackageLoadingExitPoints.ExtractConnectionsFromVisualizationData(packageJson, connectionsJToken, tempPackageFolderPath, fromVersion);

                // For example, a package made with 2.9 runs this folder migration, while one made
                // with 2.10 or later does not.
                if (fromVersion == null || fromVersion < new ProductVersion(2, 10, 0, 0, 0))
                {
                    PackageLoadingExitPoints.UpdateOpcUaCertificateFolder(tempPackageFolderPath);
                }

                // Same pattern with a later version: a package made with 2.12 runs this step but
                // skips the 2.10 one above.
                if (fromVersion == null || fromVersion < new ProductVersion(2, 16, 0, 0, 0))
                {
                    packageJson = PackageLoadingExitPoints.ExtractSiemensS7Connection(packageJson, connectionsJToken);
                }

                // Rebuilds the connection collection from the token, so anything the hooks added
                // or removed is included.
                connections = JsonHelper.DeserializeConnections(connectionsJToken.ToString());

                package = JsonHelper.DeserializePackage(packageJson);
                // A null result means the JSON deserialized to nothing. Exceptions during
                // deserialization go to the catch below instead.
                if (package == null)
                {
                    errorMessage = "Could not deserialize package JSON inside input package.";
                    return false;
                }

                package.Manifest = manifest;
                package.Connections = connections;
                // Runs after both manifest and connections are attached, because it receives the
                // whole package.
                PackageLoadingExitPoints.CleanConnections(package, tempPackageFolderPath);

                // Function scripts live in their own file under Resources, not in the package
                // JSON. A missing or broken file gives an empty collection.
                var fsPath = Path.Combine(tempPackageFolderPath, "Resources");
                package.FunctionScripts = ReadFunctionScriptCollection(fsPath);
                // Final hook, with the package complete and the Resources path available.
                PackageLoadingExitPoints.AfterDeserializingPackageJson(package, fsPath);

                // Only UI packages get default styles filled in, and only if the package has a
                // style collection.
                if (package.Type == PackageInfoTypes.UI)
                {
                    package.Styles?.SetDefaultStylesIfMissing();
                }

                // True means every step finished. The package still has to pass preflight and
                // validation.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from reading, decrypting, the hooks or deserialization becomes the
                // error message. packageJson keeps whatever was read.
                errorMessage = $"Unable to read and initialize package for compile: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Reads the function script file in the Resources folder. A missing file, unreadable text,
        /// a parse error or a null result all give an empty collection, never null.
        /// </summary>
        private static FunctionScriptInfoCollection ReadFunctionScriptCollection(string resourcesFolderPath)
        {
            // A null folder turns into an empty base path, just as in TryLoadPackageForCompile.
            var fsPath = Path.Combine(resourcesFolderPath ?? string.Empty, "ScriptFunctionCollection.json");
            if (File.Exists(fsPath))
            {
                try
                {
                    var json = File.ReadAllText(fsPath);
                    // A JSON "null" deserializes to null and is replaced by an empty collection.
                    return JsonHelper.DeserializeObject<FunctionScriptInfoCollection>(json) ?? new FunctionScriptInfoCollection();
                }
                catch
                {
                }
            }

            // Errors are swallowed here. RunFunctionScriptParameterTypeValidation reads the same
            // file separately and reports parse errors.
            return new FunctionScriptInfoCollection();
        }

        /// <summary>
        /// Best-effort recursive delete. A null, blank or missing path does nothing, and delete
        /// failures are ignored.
        /// </summary>
        private static void TryDeleteDirectory(string directoryPath)
        {
            // Protects the finally blocks, which call this even when no folder was ever created.
            if (directoryPath.IsNullOrWhiteSpace() || !Directory.Exists(directoryPath))
            {
                return;
            }

            try
            {
                // Recursive, so the whole extracted package goes, including files added during
                // compilation.
                Directory.Delete(directoryPath, recursive: true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Parses arguments in one pass. Flags without values set booleans; --in, --out and
        /// --errors each take one value and may appear once; --promote-warnings may repeat.
        /// Whenever it can, errorsPath is returned on failure as well, so the invalid-arguments
        /// report can go to the file the user asked for.
        /// </summary>
        private static bool TryParseArguments(string[] args, out CompilePackageCommandOptions options, out string errorMessage, out string errorsPath)
        {
            options = null;
            errorMessage = string.Empty;
            errorsPath = null;

            // Local copies are filled while scanning. Options are built only after every required
            // argument is present and all paths normalize.
            var compileRequested = false;
            string inputPath = null;
            string outputPath = null;
            string errorsReportPath = null;
            var warningsAsErrors = false;
            var includeStackTrace = false;
            var overwrite = false;
            // Collects categories from every --promote-warnings occurrence, in order.
            var promoteWarnings = new List<string>();

            // index is passed by ref to TryReadValue, which advances it past a consumed value. The
            // loop then moves on to the next argument.
            for (var index = 0; index < args.Length; index++)
            {
                // A null entry becomes empty, which then fails as an unknown argument with an
                // empty name.
                var arg = args[index] ?? string.Empty;

                // The compile flag may appear anywhere. It is only required to appear at least
                // once.
                if (arg.Equals(CompileFlag, StringComparison.OrdinalIgnoreCase))
                {
                    compileRequested = true;
                    continue;
                }

                if (arg.Equals(WarningsAsErrorsFlag, StringComparison.OrdinalIgnoreCase))
                {
                    warningsAsErrors = true;
                    continue;
                }

                // The value is split on commas, trimmed, and empty parts dropped. For example,
                // "LAYOUT, ,Foo" adds "LAYOUT" and "Foo". Names are not checked against known
                // categories.
                if (arg.Equals(PromoteWarningsFlag, StringComparison.OrdinalIgnoreCase))
                {
                    // On a missing value, errorMessage is set by TryReadValue and the report path
                    // is worked out from what was parsed so far.
                    if (!TryReadValue(args, ref index, PromoteWarningsFlag, out var categoryValue, out errorMessage))
                    {
                        // Only an --errors path that appeared earlier in the argument list can be
                        // used here. For example, with "--in a --bogus --errors e.json" the path
                        // is not read yet, so the report goes to the console.
                        errorsPath = GetSafeReportPath(errorsReportPath, inputPath, outputPath);
                        return false;
                    }

                    // Repeated flags add up. For example, "--promote-warnings A --promote-warnings
                    // B" gives A and B.
                    promoteWarnings.AddRange(categoryValue
                        .Split(',')
                        .Select(v => v.Trim())
                        .Where(v => v.Length > 0));
                    continue;
                }

                if (arg.Equals(IncludeStackTraceFlag, StringComparison.OrdinalIgnoreCase))
                {
                    includeStackTrace = true;
                    continue;
                }

                if (arg.Equals(OverwriteFlag, StringComparison.OrdinalIgnoreCase))
                {
                    overwrite = true;
                    continue;
                }

                // Headless was already handled by Run. It is only accepted here so it is not
                // reported as unknown.
                if (arg.Equals(HeadlessFlag, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // A second --in is an error, not an override. The same rule applies to --out and
                // --errors below.
                if (arg.Equals(InputFlag, StringComparison.OrdinalIgnoreCase))
                {
                    // The check is on null, so an earlier --in whose value was rejected never gets
                    // here, because that already returned false.
                    if (inputPath != null)
                    {
                        errorMessage = $"Duplicate argument '{InputFlag}'.";
                        errorsPath = GetSafeReportPath(errorsReportPath, inputPath, outputPath);
                        return false;
                    }

                    // inputPath is assigned through out even on failure. TryReadValue sets it to
                    // the bad value or to null.
                    if (!TryReadValue(args, ref index, InputFlag, out inputPath, out errorMessage))
                    {
                        errorsPath = GetSafeReportPath(errorsReportPath, inputPath, outputPath);
                        return false;
                    }

                    continue;
                }

                if (arg.Equals(OutputFlag, StringComparison.OrdinalIgnoreCase))
                {
                    if (outputPath != null)
                    {
                        errorMessage = $"Duplicate argument '{OutputFlag}'.";
                        errorsPath = GetSafeReportPath(errorsReportPath, inputPath, outputPath);
                        return false;
                    }

                    if (!TryReadValue(args, ref index, OutputFlag, out outputPath, out errorMessage))
                    {
                        errorsPath = GetSafeReportPath(errorsReportPath, inputPath, outputPath);
                        return false;
                    }

                    continue;
                }

                // The errors path is taken as given here. It is resolved to a full path, and
                // checked against input and output, through GetSafeReportPath.
                if (arg.Equals(ErrorsFlag, StringComparison.OrdinalIgnoreCase))
                {
                    if (errorsReportPath != null)
                    {
                        errorMessage = $"Duplicate argument '{ErrorsFlag}'.";
                        errorsPath = GetSafeReportPath(errorsReportPath, inputPath, outputPath);
                        return false;
                    }

                    if (!TryReadValue(args, ref index, ErrorsFlag, out errorsReportPath, out errorMessage))
                    {
                        errorsPath = GetSafeReportPath(errorsReportPath, inputPath, outputPath);
                        return false;
                    }

                    continue;
                }

                // Anything unrecognized stops parsing, including stray values without a flag, such
                // as a file name before --in.
                errorMessage = $"Unknown argument '{arg}'.";
                errorsPath = GetSafeReportPath(errorsReportPath, inputPath, outputPath);
                return false;
            }

            // Set before the required-argument checks, so reports for those failures can also go
            // to the errors file.
            errorsPath = GetSafeReportPath(errorsReportPath, inputPath, outputPath);

            // Required arguments are checked in this order: compile flag, input, output. Only the
            // first one missing is reported.
            if (!compileRequested)
            {
                errorMessage = $"Missing required argument '{CompileFlag}'.";
                return false;
            }

            // Whitespace-only paths count as missing, though TryReadValue already refuses blank
            // values.
            if (inputPath.IsNullOrWhiteSpace())
            {
                errorMessage = $"Missing required argument '{InputFlag} <path-to-Obdenix.pbmx>'.";
                return false;
            }

            if (outputPath.IsNullOrWhiteSpace())
            {
                errorMessage = $"Missing required argument '{OutputFlag} <path-to-output.pbmx>'.";
                return false;
            }

            // Input and output become full paths here. Every later comparison in RunCore relies on
            // this.
            if (!TryNormalizePath(inputPath, InputFlag, out var normalizedInputPath, out errorMessage))
            {
                return false;
            }

            if (!TryNormalizePath(outputPath, OutputFlag, out var normalizedOutputPath, out errorMessage))
            {
                return false;
            }

            // Stays null when no --errors was given, so reports go to the console.
            string normalizedErrorsReportPath = null;
            // A blank errors path skips normalization. A path that GetFullPath rejects fails the
            // whole parse.
            if (!string.IsNullOrWhiteSpace(errorsReportPath) &&
                !TryNormalizePath(errorsReportPath, ErrorsFlag, out normalizedErrorsReportPath, out errorMessage))
            {
                return false;
            }

            // PromoteWarnings is passed as the list itself. The options class replaces null with
            // an empty array.
            options = new CompilePackageCommandOptions(
                inputPath: normalizedInputPath,
                outputPath: normalizedOutputPath,
                errorsPath: normalizedErrorsReportPath,
                warningsAsErrors: warningsAsErrors,
                includeStackTrace: includeStackTrace,
                overwrite: overwrite,
                promoteWarnings: promoteWarnings);

            // The normalized path replaces the one from GetSafeReportPath. The conflict checks in
            // RunCore then decide whether it may be used.
            errorsPath = normalizedErrorsReportPath;
            return true;
        }

        /// <summary>
        /// Wraps Path.GetFullPath. Any exception it throws, such as for illegal characters, becomes
        /// a message naming the flag.
        /// </summary>
        private static bool TryNormalizePath(string path, string argName, out string normalizedPath, out string errorMessage)
        {
            normalizedPath = null;
            errorMessage = string.Empty;

            try
            {
                // A relative path is resolved against the current working directory, for example
                // "out\pkg.pbmx" becomes "<cwd>\out\pkg.pbmx".
                normalizedPath = Path.GetFullPath(path);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Invalid path for '{argName}': {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Reads the argument after a flag as its value. A missing, blank or "--"-prefixed next
        /// argument gives "Missing value for '&lt;flag&gt;'".
        /// </summary>
        private static bool TryReadValue(string[] args, ref int index, string argumentName, out string value, out string errorMessage)
        {
            value = null;
            errorMessage = string.Empty;

            // The flag is the last argument, so there is no value to read.
            if (index + 1 >= args.Length)
            {
                errorMessage = $"Missing value for '{argumentName}'.";
                return false;
            }

            // The index moves past the candidate even when it is rejected below. Parsing stops on
            // that failure anyway.
            index += 1;
            value = args[index];

            // A value starting with "--" counts as missing, so "--in --out x.pbmx" reports a
            // missing value for --in instead of taking "--out" as a path.
            if (value.IsNullOrWhiteSpace() || value.StartsWith("--", StringComparison.Ordinal))
            {
                errorMessage = $"Missing value for '{argumentName}'.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a full errors path, or null when there is none or when it points at the input or
        /// output file. Null makes reports go to the console, so a report never overwrites those
        /// files.
        /// </summary>
        private static string GetSafeReportPath(string reportPath, string inputPath, string outputPath)
        {
            // No errors path means console output.
            if (string.IsNullOrWhiteSpace(reportPath))
            {
                return null;
            }

            try
            {
                // All three paths are resolved to full paths, so relative and absolute spellings
                // of the same file compare equal, ignoring case.
                var normalizedReportPath = Path.GetFullPath(reportPath);
                var normalizedInputPath = string.IsNullOrWhiteSpace(inputPath) ? null : Path.GetFullPath(inputPath);
                var normalizedOutputPath = string.IsNullOrWhiteSpace(outputPath) ? null : Path.GetFullPath(outputPath);

                // The input or output path may still be null at the time of a parse failure, and
                // then that comparison is skipped.
                if (normalizedInputPath != null && string.Equals(normalizedReportPath, normalizedInputPath, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                if (normalizedOutputPath != null && string.Equals(normalizedReportPath, normalizedOutputPath, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                return normalizedReportPath;
            }
            catch
            {
                // If a path cannot be normalized, the raw report path is returned and the writer
                // gets whatever the caller gave.
                return reportPath;
            }
        }

        /// <summary>
        /// Success report: Success true, exit code 0, the validation warnings, then one info
        /// message with the output path. Layout warnings may be added by the caller afterwards.
        /// </summary>
        private static CompilePackageReport CreateSuccessReport(CompilePackageCommandOptions options, ValidationResultCollection validationMessages)
        {
            var report = CreateBaseReport(success: true, exitCode: (int)CompilePackageExitCode.Success, summary: "Compilation succeeded.", options: options);
            // Only warnings are copied. Reaching this point means there were no validation errors.
            foreach (var warning in validationMessages.Where(m => m.Type == ValidationResultTypes.Warning))
            {
                report.Messages.Add(ToReportMessage(warning));
            }

            // Always the last message added here, so readers can find where the output went.
            report.Messages.Add(new CompilePackageReportMessage
            {
                Type = "Info",
                Code = "OUTPUT_WRITTEN",
                Message = $"Compiled package was written to '{options.OutputPath}'.",
                SourceType = string.Empty
            });

            return report;
        }

        /// <summary>
        /// Failure report with exit code 2 and the given messages copied in order. Besides
        /// preflight, it is also used for deserialization and runtime-check failures.
        /// </summary>
        private static CompilePackageReport CreatePreflightFailureReport(string summary, CompilePackageCommandOptions options, IEnumerable<CompilePackageReportMessage> messages)
        {
            var report = CreateBaseReport(success: false, exitCode: (int)CompilePackageExitCode.ValidationFailed, summary: summary, options: options);

            foreach (var item in messages)
            {
                report.Messages.Add(item);
            }

            return report;
        }

        /// <summary>
        /// For every rule in TypeNameValidationRules, finds each scalar property with that name
        /// anywhere in the JSON ("$.." is recursive descent). The value must be a non-empty string
        /// that resolves to a type derived from the rule's base type.
        /// </summary>
        private static List<CompilePackageReportMessage> RunTypeNamePreflightValidation(string inputJson)
        {
            var messages = new List<CompilePackageReportMessage>();
            // A null input is parsed as an empty string, which makes JObject.Parse throw. Callers
            // handle that exception.
            var root = JObject.Parse(inputJson ?? string.Empty);

            foreach (var (propertyName, baseType) in TypeNameValidationRules)
            {
                // For example, "$..ControlTypeName" matches that property at any depth, in
                // screens, templates and nested controls alike.
                var propertyPath = $"$..{propertyName}";
                // OfType<JValue> keeps only scalar values. A type-name property holding an object
                // or an array is skipped silently rather than reported.
                var propertyValues = root.SelectTokens(propertyPath).OfType<JValue>();

                foreach (var propertyValue in propertyValues)
                {
                    // null, numbers and booleans all fail here with the "non-empty string"
                    // message, which includes the JSON path of the value.
                    if (propertyValue.Type != JTokenType.String)
                    {
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "PREFLIGHT_INVALID_TYPE_NAME_VALUE",
                            Message = $"'{propertyName}' at '{propertyValue.Path}' must be a non-empty string.",
                            SourceType = baseType.FullName ?? string.Empty
                        });
                        continue;
                    }

                    var typeNameValue = propertyValue.Value<string>();
                    // An empty or whitespace string gets the same message as a non-string value.
                    if (typeNameValue.IsNullOrWhiteSpace())
                    {
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "PREFLIGHT_INVALID_TYPE_NAME_VALUE",
                            Message = $"'{propertyName}' at '{propertyValue.Path}' must be a non-empty string.",
                            SourceType = baseType.FullName ?? string.Empty
                        });
                        continue;
                    }

                    // The value must name an existing type that is assignable to the base type. A
                    // real type from another family still fails.
                    if (!CanResolveTypeName(baseType, typeNameValue))
                    {
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "PREFLIGHT_INVALID_TYPE_NAME_VALUE",
                            Message = $"Invalid '{propertyName}' value '{typeNameValue}' at '{propertyValue.Path}'.",
                            SourceType = baseType.FullName ?? string.Empty
                        });
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Resolves the name in the base type's namespace and checks that the result derives from,
        /// or equals, the base type. A null base or a blank name gives false.
        /// </summary>
        private static bool CanResolveTypeName(Type baseType, string typeNameValue)
        {
            if (baseType == null || typeNameValue.IsNullOrWhiteSpace())
            {
                return false;
            }

            // Builds "<namespace of base>.<value>" from the pattern. For example, "ButtonInfo"
            // under ControlInfo's namespace. Type.GetType with a name that is not
            // assembly-qualified only searches the calling assembly and the core library, and
            // throwOnError false makes it return null when nothing is found.
            var resolvedType = Type.GetType("{0}.{1}".ReplaceWith(baseType.Namespace, typeNameValue), throwOnError: false);
            return resolvedType != null && baseType.IsAssignableFrom(resolvedType);
        }

        /// <summary>
        /// Reports JSON properties that the resolved type does not serialize. When the type name
        /// does not resolve, it checks against the union of properties over the whole base-type
        /// family, so only names unknown to every member are reported. Objects whose paths are in
        /// ignoredTypedObjectPaths are skipped.
        /// </summary>
        private static List<CompilePackageReportMessage> RunUnknownPropertyPreflightValidation(string inputJson, ISet<string> ignoredTypedObjectPaths = null)
        {
            var messages = new List<CompilePackageReportMessage>();
            var root = JObject.Parse(inputJson ?? string.Empty);
            // Uses the same contract resolver as real deserialization, so "allowed" means the JSON
            // names the serializer actually maps, including any renamed properties.
            var contractResolver = JsonHelper.CreateSettings().ContractResolver;
            // Caches contract property names per type. It is shared with the family lookup, so
            // each concrete type is resolved at most once per call.
            var propertyNameCache = new Dictionary<Type, HashSet<string>>();
            // Caches the family-wide unions per base type for this call, because building one
            // scans the base type's assembly.
            var familyPropertyNameCache = new Dictionary<Type, HashSet<string>>();

            foreach (var (propertyName, baseType) in TypeNameValidationRules)
            {
                var propertyPath = $"$..{propertyName}";
                var propertyValues = root.SelectTokens(propertyPath).OfType<JValue>();

                foreach (var propertyValue in propertyValues)
                {
                    // Only a type-name property that sits directly in an object is considered.
                    // That object is the one whose other properties are checked.
                    if (!(propertyValue.Parent is JProperty typePropertyValue) || !(typePropertyValue.Parent is JObject typedObject))
                    {
                        continue;
                    }

                    // Objects already reported by the top-level element type check are skipped, so
                    // they get no extra unknown-property errors.
                    if (ignoredTypedObjectPaths != null && ignoredTypedObjectPaths.Contains(typedObject.Path))
                    {
                        continue;
                    }

                    // A non-string scalar is converted to text here. An unresolved name then falls
                    // into the family check below.
                    var typeNameValue = propertyValue.Value<string>();
                    if (typeNameValue.IsNullOrWhiteSpace())
                    {
                        continue;
                    }

                    // Same namespace-based lookup as CanResolveTypeName. The type is needed here,
                    // not just a yes/no answer.
                    var resolvedType = Type.GetType("{0}.{1}".ReplaceWith(baseType.Namespace, typeNameValue), throwOnError: false);
                    // An unknown or wrong-family type name was already reported by the type-name
                    // check. Checking against the family union keeps extra errors to properties
                    // that no type in the family has.
                    if (resolvedType == null || !baseType.IsAssignableFrom(resolvedType))
                    {
                        // For example, if one control type has "Text" and another has "Source",
                        // both names are allowed when the control's type name cannot be resolved.
                        var allowedProperties = GetSerializablePropertyNamesForTypeFamily(baseType, contractResolver, propertyNameCache, familyPropertyNameCache);
                        foreach (var property in typedObject.Properties())
                        {
                            if (!allowedProperties.Contains(property.Name))
                            {
                                messages.Add(new CompilePackageReportMessage
                                {
                                    Type = nameof(CompilePackageReportMessageType.Error),
                                    Code = "PREFLIGHT_UNKNOWN_PROPERTY",
                                    Message = $"Unknown property '{property.Name}' at '{property.Path}' for type '{typeNameValue}'.",
                                    SourceType = baseType.FullName ?? string.Empty
                                });
                            }
                        }

                        continue;
                    }

                    // With a resolved type only its own serializable names are allowed, so a
                    // property that belongs to a sibling type is reported.
                    var allowedPropertyNames = GetSerializablePropertyNames(resolvedType, contractResolver, propertyNameCache);
                    foreach (var property in typedObject.Properties())
                    {
                        if (!allowedPropertyNames.Contains(property.Name))
                        {
                            messages.Add(new CompilePackageReportMessage
                            {
                                Type = nameof(CompilePackageReportMessageType.Error),
                                Code = "PREFLIGHT_UNKNOWN_PROPERTY",
                                Message = $"Unknown property '{property.Name}' at '{property.Path}' for type '{typeNameValue}'.",
                                SourceType = resolvedType.FullName ?? string.Empty
                            });
                        }
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Finds elements directly under Data.Elements whose ElementTypeName is a key in
        /// TopLevelElementTypeReplacements and reports each one with the suggested name. Their
        /// object paths are returned so later checks can skip those objects.
        /// </summary>
        private static List<CompilePackageReportMessage> RunTopLevelDataElementTypeContextValidation(string inputJson, out HashSet<string> invalidTypedObjectPaths)
        {
            var messages = new List<CompilePackageReportMessage>();
            var root = JObject.Parse(inputJson ?? string.Empty);
            // Paths are compared ordinally, and they match the JObject.Path values the later
            // checks look up.
            invalidTypedObjectPaths = new HashSet<string>(StringComparer.Ordinal);

            // Only the top level of Data.Elements is matched, so nested elements with these type
            // names are not affected.
            foreach (var elementObject in root.SelectTokens("$.Data.Elements[*]").OfType<JObject>())
            {
                var elementTypeName = elementObject["ElementTypeName"]?.Value<string>();
                // For example, an element typed "StringElementInfo" is reported with a suggestion
                // to use "ObdenixStringElementInfo".
                if (!elementTypeName.IsNullOrWhiteSpace() && TopLevelElementTypeReplacements.TryGetValue(elementTypeName, out var suggestedTypeName))
                {
                    // The object's path, such as "Data.Elements[2]", is recorded rather than the
                    // path of the type-name property, because the later checks compare against the
                    // owning object's path.
                    invalidTypedObjectPaths.Add(elementObject.Path);
                    messages.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "PREFLIGHT_INVALID_ELEMENT_TYPE_CONTEXT",
                        Message = $"Top-level data element type '{elementTypeName}' at '{elementObject.Path}.ElementTypeName' is not allowed. Use '{suggestedTypeName}' instead.",
                        SourceType = typeof(DataElementInfo).FullName ?? string.Empty
                    });
                }
            }

            return messages;
        }

        /// <summary>
        /// Deserializes each typed object into the type its type-name property resolves to, and
        /// reports every value the serializer rejects. Unresolved type names and ignored objects
        /// are skipped, because other checks already report them.
        /// </summary>
        private static List<CompilePackageReportMessage> RunPropertyValuePreflightValidation(string inputJson, ISet<string> ignoredTypedObjectPaths = null)
        {
            var messages = new List<CompilePackageReportMessage>();
            var root = JObject.Parse(inputJson ?? string.Empty);

            foreach (var (propertyName, baseType) in TypeNameValidationRules)
            {
                var propertyPath = $"$..{propertyName}";
                var propertyValues = root.SelectTokens(propertyPath).OfType<JValue>();

                foreach (var propertyValue in propertyValues)
                {
                    if (!(propertyValue.Parent is JProperty typeValueProperty) || !(typeValueProperty.Parent is JObject typedObject))
                    {
                        continue;
                    }

                    if (ignoredTypedObjectPaths != null && ignoredTypedObjectPaths.Contains(typedObject.Path))
                    {
                        continue;
                    }

                    var typeNameValue = propertyValue.Value<string>();
                    if (typeNameValue.IsNullOrWhiteSpace())
                    {
                        continue;
                    }

                    // Same namespace lookup as the other type-name checks.
                    var resolvedType = Type.GetType("{0}.{1}".ReplaceWith(baseType.Namespace, typeNameValue), throwOnError: false);
                    // A type that does not resolve cannot be used as a deserialization target, so
                    // no value errors come from that object.
                    if (resolvedType == null || !baseType.IsAssignableFrom(resolvedType))
                    {
                        continue;
                    }

                    // Deserializes only this object, not the whole document, so each error is tied
                    // to the object's own type and path.
                    var deserializationErrors = CollectDeserializationErrors(typedObject, resolvedType);
                    foreach (var deserializationError in deserializationErrors)
                    {
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "PREFLIGHT_INVALID_PROPERTY_VALUE",
                            Message = $"Invalid property value for type '{typeNameValue}': {deserializationError}",
                            SourceType = resolvedType.FullName ?? string.Empty
                        });
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Value check for the objects in FixedTypeValidationRules. They are deserialized straight
        /// into their fixed type with no type name involved. A path that matches nothing gives no
        /// messages.
        /// </summary>
        private static List<CompilePackageReportMessage> RunFixedTypePropertyValuePreflightValidation(string inputJson)
        {
            var messages = new List<CompilePackageReportMessage>();
            var root = JObject.Parse(inputJson ?? string.Empty);

            foreach (var (jsonPath, targetType) in FixedTypeValidationRules)
            {
                var typedObjects = root.SelectTokens(jsonPath).OfType<JObject>();
                foreach (var typedObject in typedObjects)
                {
                    // For example, each entry of "$.Screens[*]" is deserialized as a screen on its
                    // own, so a bad value in one screen is reported with that screen's path.
                    var deserializationErrors = CollectDeserializationErrors(typedObject, targetType);
                    foreach (var deserializationError in deserializationErrors)
                    {
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "PREFLIGHT_INVALID_PROPERTY_VALUE",
                            Message = $"Invalid property value for type '{targetType.Name}': {deserializationError}",
                            SourceType = targetType.FullName ?? string.Empty
                        });
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Unknown-property check for the fixed-type objects. Each property name must be one the
        /// contract resolver maps for the target type.
        /// </summary>
        private static List<CompilePackageReportMessage> RunFixedTypeUnknownPropertyPreflightValidation(string inputJson)
        {
            var messages = new List<CompilePackageReportMessage>();
            var root = JObject.Parse(inputJson ?? string.Empty);
            var contractResolver = JsonHelper.CreateSettings().ContractResolver;
            var propertyNameCache = new Dictionary<Type, HashSet<string>>();

            foreach (var (jsonPath, targetType) in FixedTypeValidationRules)
            {
                // Resolved once per rule, before its objects are visited, since the target type
                // does not depend on the object.
                var allowedPropertyNames = GetSerializablePropertyNames(targetType, contractResolver, propertyNameCache);
                var typedObjects = root.SelectTokens(jsonPath).OfType<JObject>();

                foreach (var typedObject in typedObjects)
                {
                    foreach (var property in typedObject.Properties())
                    {
                        if (!allowedPropertyNames.Contains(property.Name))
                        {
                            messages.Add(new CompilePackageReportMessage
                            {
                                Type = nameof(CompilePackageReportMessageType.Error),
                                Code = "PREFLIGHT_UNKNOWN_PROPERTY",
                                Message = $"Unknown property '{property.Name}' at '{property.Path}' for type '{targetType.Name}'.",
                                SourceType = targetType.FullName ?? string.Empty
                            });
                        }
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Checks the raw function script file: it must parse as a JSON array, and each ReturnType
        /// and ParameterType string must be a name of FunctionScriptParameterType. Missing or blank
        /// files give nothing. Entries that are not objects, and non-string type values, are
        /// skipped.
        /// </summary>
        private static List<CompilePackageReportMessage> RunFunctionScriptParameterTypeValidation(string tempPackageFolderPath)
        {
            var messages = new List<CompilePackageReportMessage>();

            var resourcesFolderPath = Path.Combine(tempPackageFolderPath ?? string.Empty, "Resources");
            var functionScriptCollectionPath = Path.Combine(resourcesFolderPath, "ScriptFunctionCollection.json");
            // The file is optional, so a missing file gives no messages.
            if (!File.Exists(functionScriptCollectionPath))
            {
                return messages;
            }

            JArray functionScriptsArray;
            try
            {
                var rawJson = File.ReadAllText(functionScriptCollectionPath);
                // Whitespace-only content also passes with no messages.
                if (rawJson.IsNullOrWhiteSpace())
                {
                    return messages;
                }

                // The top level has to be a JSON array. The parser error message is quoted in the
                // report.
                functionScriptsArray = JArray.Parse(rawJson);
            }
            catch (JsonReaderException parseException)
            {
                // Only JSON reader errors are reported. That is where the parser's own description
                // of the bad location comes from.
                messages.Add(new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = "INVALID_FUNCTION_SCRIPT_JSON",
                    Message = $"'ScriptFunctionCollection.json' does not parse as JSON: \"{parseException.Message}\".",
                    SourceType = typeof(FunctionScriptInfo).FullName ?? string.Empty
                });
                return messages;
            }
            catch
            {
                // Other failures, such as a file that cannot be read, give no messages. Loading
                // then falls back to an empty collection.
                return messages;
            }

            // Comparison is ordinal, so the names have to match the enum member names exactly,
            // including case.
            var validParameterTypeNames = new HashSet<string>(Enum.GetNames(typeof(FunctionScriptParameterType)), StringComparer.Ordinal);
            var validValuesText = string.Join(", ", Enum.GetNames(typeof(FunctionScriptParameterType)));

            for (var functionIndex = 0; functionIndex < functionScriptsArray.Count; functionIndex++)
            {
                // Non-object array entries are ignored, not reported.
                if (!(functionScriptsArray[functionIndex] is JObject functionScriptObject))
                {
                    continue;
                }

                // A function is named by its Name. Without one, by its array index, for example
                // "at index [3]".
                var functionName = functionScriptObject["Name"]?.Value<string>();
                var functionDisplay = functionName.IsNotNullOrEmpty() ? $"'{functionName}'" : $"at index [{functionIndex}]";

                // ReturnType is checked only when it is a string. A missing or numeric value gets
                // no message here.
                if (functionScriptObject["ReturnType"] is JValue returnTypeValue && returnTypeValue.Type == JTokenType.String)
                {
                    var returnTypeText = returnTypeValue.Value<string>();
                    if (!validParameterTypeNames.Contains(returnTypeText))
                    {
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "INVALID_FUNCTION_SCRIPT_PARAMETER_TYPE",
                            Message = $"Function script {functionDisplay} has an invalid ReturnType '{returnTypeText}'. Valid values are: {validValuesText}.",
                            SourceType = typeof(FunctionScriptInfo).FullName ?? string.Empty
                        });
                    }
                }

                // A function without a Parameters array has nothing more to check.
                if (!(functionScriptObject["Parameters"] is JArray parametersArray))
                {
                    continue;
                }

                for (var parameterIndex = 0; parameterIndex < parametersArray.Count; parameterIndex++)
                {
                    if (!(parametersArray[parameterIndex] is JObject parameterObject))
                    {
                        continue;
                    }

                    var parameterName = parameterObject["ParameterName"]?.Value<string>();
                    var parameterDisplay = parameterName.IsNotNullOrEmpty() ? $"'{parameterName}'" : $"at index [{parameterIndex}]";

                    // As with ReturnType, only string ParameterType values are checked.
                    if (!(parameterObject["ParameterType"] is JValue parameterTypeValue) || parameterTypeValue.Type != JTokenType.String)
                    {
                        continue;
                    }

                    var parameterTypeText = parameterTypeValue.Value<string>();
                    if (!validParameterTypeNames.Contains(parameterTypeText))
                    {
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "INVALID_FUNCTION_SCRIPT_PARAMETER_TYPE",
                            Message = $"Function script {functionDisplay} has parameter {parameterDisplay} with an invalid ParameterType '{parameterTypeText}'. Valid values are: {validValuesText}.",
                            SourceType = typeof(FunctionScriptInfo).FullName ?? string.Empty
                        });
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Finds every scalar "Blocks" property and checks that its text is Base64-encoded UTF-8
        /// XML that loads into a workspace with no invalid blocks. null and empty values are
        /// accepted. Messages name the owning control when one can be found.
        /// </summary>
        private static List<CompilePackageReportMessage> RunBlocksPreflightValidation(string inputJson)
        {
            var messages = new List<CompilePackageReportMessage>();
            var root = JObject.Parse(inputJson ?? string.Empty);
            // Deserializes a separate package from the same JSON for the override scope below, so
            // block loading sees the package's content. A failure throws to the caller.
            var package = JsonHelper.DeserializePackage(inputJson);
            // Block types are registered once per process, before any workspace is built from XML.
            EnsureBlocksRegisteredForPreflight();

            // Workspace loading and the IsValid checks run inside this scope, and it ends when the
            // loop finishes.
            using (ObdenixProject.BeginPackageOverride(package))
            {
                // Only scalar Blocks values are matched. A Blocks property holding an object or
                // array is not checked.
                var blocksValues = root.SelectTokens("$..Blocks").OfType<JValue>();

                foreach (var blocksValue in blocksValues)
                {
                    // Built before the null check, so it is computed for every value, including
                    // ones that are skipped.
                    var blocksOwnerContext = BuildBlocksOwnerContext(blocksValue);

                    // A JSON null means no blocks and is accepted.
                    if (blocksValue.Type == JTokenType.Null)
                    {
                        continue;
                    }

                    // Numbers and booleans are reported, since only a string can hold the encoded
                    // XML.
                    if (blocksValue.Type != JTokenType.String)
                    {
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "PREFLIGHT_INVALID_BLOCKS",
                            Message = $"'Blocks' at '{blocksValue.Path}' must be a Base64 string that contains XML.{blocksOwnerContext}",
                            SourceType = typeof(ScriptInfo).FullName ?? string.Empty
                        });
                        continue;
                    }

                    var blocksText = blocksValue.Value<string>();
                    // An empty string is accepted like null.
                    if (blocksText.IsNullOrWhiteSpace())
                    {
                        continue;
                    }

                    try
                    {
                        // Decoding errors throw FormatException and are reported as "not valid
                        // Base64".
                        var blocksBytes = Convert.FromBase64String(blocksText);
                        var blocksXml = Encoding.UTF8.GetString(blocksBytes);
                        if (blocksXml.IsNullOrWhiteSpace())
                        {
                            continue;
                        }

                        // XML parse errors are not FormatException, so they fall to the general
                        // catch and are reported as invalid XML with the parser's message.
                        var workspaceXml = XElement.Parse(blocksXml, LoadOptions.None);
                        var workspace = new Workspace();
                        workspace.FromXml(workspaceXml);

                        // Every invalid block gets its own message with its type name and ID.
                        var invalidBlocks = workspace.AllBlocks().Where(block => block != null && !block.IsValid).ToList();
                        foreach (var invalidBlock in invalidBlocks)
                        {
                            messages.Add(new CompilePackageReportMessage
                            {
                                Type = nameof(CompilePackageReportMessageType.Error),
                                Code = "PREFLIGHT_INVALID_BLOCKS",
                                Message = $"'Blocks' at '{blocksValue.Path}' contains invalid block '{invalidBlock.TypeName}' (ID: '{invalidBlock.ID}').{blocksOwnerContext}",
                                SourceType = (invalidBlock.GetType().FullName ?? typeof(ScriptInfo).FullName) ?? string.Empty
                            });
                        }
                    }
                    catch (FormatException)
                    {
                        // Reported separately, so a wrong encoding is easy to tell apart from bad
                        // XML.
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "PREFLIGHT_INVALID_BLOCKS",
                            Message = $"'Blocks' at '{blocksValue.Path}' is not valid Base64.{blocksOwnerContext}",
                            SourceType = typeof(ScriptInfo).FullName ?? string.Empty
                        });
                    }
                    catch (Exception ex)
                    {
                        // Covers XML parse errors and any exception from workspace loading. The
                        // message quotes the exception text.
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "PREFLIGHT_INVALID_BLOCKS",
                            Message = $"'Blocks' at '{blocksValue.Path}' does not contain valid XML: {ex.Message}{blocksOwnerContext}",
                            SourceType = typeof(ScriptInfo).FullName ?? string.Empty
                        });
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Describes the owner of a token as " Owner: ControlTypeName='…', Text='…', Name='…'". Any
        /// empty part is left out, and no details at all give an empty string.
        /// </summary>
        private static string BuildBlocksOwnerContext(JToken token)
        {
            if (token == null)
            {
                return string.Empty;
            }

            // Prefers the nearest ancestor object that has ControlTypeName, so a script nested
            // inside a control names the control. Otherwise it uses the nearest enclosing object.
            var owner = token.Ancestors()
                                     .OfType<JObject>()
                                     .FirstOrDefault(obj => obj["ControlTypeName"] != null)
                         ?? token.Ancestors()
                                     .OfType<JObject>()
                                     .FirstOrDefault();

            if (owner == null)
            {
                return string.Empty;
            }

            var details = new List<string>();

            var controlTypeName = owner["ControlTypeName"]?.Value<string>();
            if (controlTypeName.IsNotNullOrEmpty())
            {
                details.Add($"ControlTypeName='{TrimForReport(controlTypeName, 120)}'");
            }

            var ownerText = owner["Text"]?.Value<string>();
            if (ownerText.IsNotNullOrEmpty())
            {
                details.Add($"Text='{TrimForReport(ownerText, 120)}'");
            }

            var ownerName = owner["Name"]?.Value<string>();
            if (ownerName.IsNotNullOrEmpty())
            {
                details.Add($"Name='{TrimForReport(ownerName, 120)}'");
            }

            // No usable details means no suffix, so the message ends right after its main text.
            if (details.Count == 0)
            {
                return string.Empty;
            }

            // The leading space lets callers add the result directly after a sentence.
            return $" Owner: {string.Join(", ", details)}";
        }

        /// <summary>
        /// Shortens long values for messages. A null, empty or short value is returned unchanged.
        /// </summary>
        private static string TrimForReport(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }

            // For example, a 130-character value with maxLength 120 becomes its first 120
            // characters plus "...", 123 characters in all.
            return value.Substring(0, maxLength) + "...";
        }

        /// <summary>
        /// Validates every script in the package with a ScriptValidator built for the script's
        /// screen and data, picking the validator method by script type.
        /// DynamicUserData.CompileMode is on for the whole loop and is always reset afterwards.
        /// </summary>
        private static List<CompilePackageReportMessage> RunScriptPreflightValidation(PackageInfo package)
        {
            var messages = new List<CompilePackageReportMessage>();
            if (package == null)
            {
                return messages;
            }

            // The package's function scripts, including the bundled ones added before validation,
            // are passed to each validator so calls to them resolve.
            var functionScriptSources = package.FunctionScripts?.GetExecutableScripts() ?? new List<string>();

            // This is a static switch, so it is visible to anything else running in the process
            // while validation is in progress. The finally block turns it off again.
            DynamicUserData.CompileMode = true;
            try
            {
                // Each tuple holds the screen, the owning object, the script itself and the
                // template host. Entries without a script are skipped.
                foreach (var scriptTuple in package.GetScripts<ScriptInfo>(null))
                {
                    var scriptInfo = scriptTuple?.Item3;
                    if (scriptInfo == null)
                    {
                        continue;
                    }

                    // UI packages validate against the script's own screen, or the first screen
                    // when there is none. Other packages get null.
                    var validationScreen = ResolveValidationScreen(package, scriptTuple);

                    // A new validator is created for each script, so per-script settings such as
                    // ViewItemColumns or line-number adjustment do not carry over to the next
                    // script.
                    var validator = new ScriptValidator(
                        package.Type == PackageInfoTypes.UI,
                        package.Data,
                        package.Flows,
                        validationScreen,
                        package.Screens,
                        package.Timers,
                        functionScriptSources);

                    // Scripts inside a tile or list view template see the columns of the list
                    // their host is bound to, so column references in the template's scripts
                    // resolve.
                    if (scriptTuple?.Item4 is TileView2Info tileView2 && tileView2.Source.IsNotNullOrEmpty())
                    {
                        var designerBinding = DesignerBinding.Parse(tileView2.Source);
                        if (designerBinding != null && package.Data.Elements[designerBinding.ElementName] is ListElementInfo listElement)
                        {
                            validator.ViewItemColumns = listElement.Columns;
                        }
                    }
                    else if (scriptTuple?.Item4 is ListView2Info listView2 && listView2.Source.IsNotNullOrEmpty())
                    {
                        var designerBinding = DesignerBinding.Parse(listView2.Source);
                        if (designerBinding != null && package.Data.Elements[designerBinding.ElementName] is ListElementInfo listElement)
                        {
                            validator.ViewItemColumns = listElement.Columns;
                        }
                    }

                    // A failed script adds an error that also carries the script text, so the
                    // report shows the code that failed.
                    if (!TryValidateScript(validator, package, scriptTuple, out var validationError))
                    {
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "PREFLIGHT_SCRIPT_VALIDATION_FAILED",
                            Message = $"Script validation failed for {BuildScriptContext(scriptTuple)}: {validationError}",
                            SourceType = scriptInfo.GetType().FullName ?? string.Empty,
                            Script = scriptInfo.Script
                        });
                    }
                }
            }
            finally
            {
                // Always turned off, even if validation throws, so the flag does not stay set
                // after the check.
                DynamicUserData.CompileMode = false;
            }

            return messages;
        }

        /// <summary>
        /// Only UI packages have a screen context. The tuple's screen is preferred, then the first
        /// screen, which can be null when the package has no screens.
        /// </summary>
        private static ScreenInfo ResolveValidationScreen(PackageInfo package, Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject> scriptTuple)
        {
            if (package?.Type != PackageInfoTypes.UI)
            {
                return null;
            }

            return scriptTuple?.Item1 ?? package.Screens?.FirstOrDefault();
        }

        /// <summary>
        /// Sends the script to the validator method for its kind, catches any exception and turns
        /// it into "&lt;ExceptionType&gt;: &lt;message&gt;". Returns the validator's own result
        /// otherwise.
        /// </summary>
        private static bool TryValidateScript(ScriptValidator validator, PackageInfo package, Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject> scriptTuple, out string errorMessage)
        {
            errorMessage = null;
            var scriptInfo = scriptTuple?.Item3;
            var script = scriptInfo?.Script ?? string.Empty;

            try
            {
                // Case order matters. The data-event and event cases with a data-element owner
                // come before the general event case, so only events without such an owner use
                // activation-script rules.
                switch (scriptInfo)
                {
                    case ActivationScriptInfo _:
                        return validator.TryValidateActivationScript(script, out errorMessage);

                    case GlobalEventScriptInfo globalEventScript:
                        return TryValidateGlobalEventScript(validator, globalEventScript, script, out errorMessage);

                    // A control event with a control owner is validated against the control's mock
                    // types. Without a control owner it falls to a later case.
                    case ControlEventScriptInfo controlEventScript when scriptTuple.Item2 is ControlInfo controlInfo:
                        return TryValidateControlEventScript(validator, package, controlInfo, controlEventScript, script, out errorMessage);

                    case DataEventScriptInfo _ when scriptTuple.Item2 is DataElementInfo dataDataElementInfo:
                        return TryValidateDataEventScript(validator, dataDataElementInfo, script, out errorMessage);

                    // Event scripts owned by a data element are routed like data event scripts, so
                    // they get the element's refresh context.
                    case EventScriptInfo _ when scriptTuple.Item2 is DataElementInfo eventDataElementInfo:
                        return TryValidateDataEventScript(validator, eventDataElementInfo, script, out errorMessage);

                    // Any other event script is validated as an activation script.
                    case EventScriptInfo _:
                        return validator.TryValidateActivationScript(script, out errorMessage);

                    case TimerScriptInfo _:
                    case FileScriptInfo _:
                        return validator.TryValidateTimerScript(script, out errorMessage);

                    // Function scripts get a prefix that declares their parameters as locals, so
                    // the parameter names resolve when the body is validated.
                    case FunctionScriptInfo functionScript:
                        var functionPrefix = BuildFunctionValidationPrefix(functionScript);
                        // Set before validating the prefixed text, because the prefix adds a line
                        // ahead of the script body.
                        validator.SetLineNumberAdjustment(2, 1);
                        return validator.TryValidateFunctionScript(functionPrefix + script, functionScript, out errorMessage, out _);

                    // Script types not matched above use the generic validation.
                    default:
                        return validator.TryValidate(script, out errorMessage);
                }
            }
            catch (Exception ex)
            {
                // An exception from the validator becomes a failed result, so one broken script
                // does not stop the others from being checked.
                errorMessage = $"{ex.GetType().Name}: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Picks the context object for a global event by its name, using exact, case-sensitive
        /// matches. A name not listed uses the overload without a context.
        /// </summary>
        private static bool TryValidateGlobalEventScript(ScriptValidator validator, GlobalEventScriptInfo scriptInfo, string script, out string errorMessage)
        {
            switch (scriptInfo?.Name)
            {
                case "KeyPressed":
                    return validator.TryValidateGlobalEventScript(script, new GlobalEventKeyPressedContext(), out errorMessage);

                case "KeyInput":
                    return validator.TryValidateGlobalEventScript(script, new GlobalEventKeyInputContext(), out errorMessage);

                case "ScreenClicked":
                    return validator.TryValidateGlobalEventScript(script, new GlobalEventScreenClickedContext(), out errorMessage);

                case "DataSourceUpdateFailed":
                    return validator.TryValidateGlobalEventScript(script, new GlobalEventDataSourceUpdateFailedContext(), out errorMessage);

                case "CallIncoming":
                    return validator.TryValidateGlobalEventScript(script, new GlobalEventSipCallIncomingContext(), out errorMessage);

                case "CallStarted":
                    return validator.TryValidateGlobalEventScript(script, new GlobalEventSipCallStartedContext(), out errorMessage);

                case "CallEnded":
                    return validator.TryValidateGlobalEventScript(script, new GlobalEventSipCallEndedContext(), out errorMessage);

                case "VoIPSignalReceived":
                    return validator.TryValidateGlobalEventScript(script, new GlobalEventSipCallDtmfSignalReceivedContext(), out errorMessage);

                // Unknown or null event names fall back to the validation without a context.
                default:
                    return validator.TryValidateGlobalEventScript(script, out errorMessage);
            }
        }

        /// <summary>
        /// Chooses the refresh context from the data element's type. Elements with no specific
        /// context are validated as activation scripts.
        /// </summary>
        private static bool TryValidateDataEventScript(ScriptValidator validator, DataElementInfo dataElementInfo, string script, out string errorMessage)
        {
            switch (dataElementInfo)
            {
                case EdgeListElementInfo edgeListElementInfo:
                    // The edge type decides between the two refresh contexts.
                    return edgeListElementInfo.EdgeType == ObdenixEdgeType.Edge1
                        ? validator.TryValidateEdgeRefreshedScript(script, new RefreshedEdge1ListElementInfoContext(), out errorMessage)
                        : validator.TryValidateEdgeRefreshedScript(script, new RefreshedEdgeAdcListElementInfoContext(), out errorMessage);

                case MqttListElementInfo mqttListElementInfo:
                    return validator.TryValidateMqttRefreshedScript(script, RefreshedMqttListElementInfoContext.For(mqttListElementInfo.MessageType), out errorMessage);

                // Must come before the general OPC UA case, or the simple message type would never
                // get its own context.
                case OpcUaListElementInfo {MessageType: OpcUaMessageType.Simple} _:
                    return validator.TryValidateOpcUaRefreshedScript(script, new RefreshedSimpleOpcUaListElementInfoContext(), out errorMessage);

                case OpcUaListElementInfo _:
                    return validator.TryValidateOpcUaRefreshedScript(script, new RefreshedOpcUaListElementInfoContext(), out errorMessage);

                default:
                    return validator.TryValidateActivationScript(script, out errorMessage);
            }
        }

        /// <summary>
        /// Validates a control event script against mock types read from attributes on the
        /// control's class. It fails when the control has no associated mock or no event attribute
        /// matching the script name. When the event's handler can build a mock instance, that
        /// instance is used; otherwise validation uses the mock type.
        /// </summary>
        private static bool TryValidateControlEventScript(ScriptValidator validator, PackageInfo package, ControlInfo controlInfo, ControlEventScriptInfo controlEventScript, string script, out string errorMessage)
        {
            errorMessage = null;

            // Attributes are searched through inheritance, and the first AssociatedMockAttribute
            // found gives the interface the script is checked against.
            var mockInterfaceType = controlInfo.GetType()
                .GetCustomAttributes(typeof(AssociatedMockAttribute), true)
                .Cast<AssociatedMockAttribute>()
                .FirstOrDefault()
                ?.MockType;

            if (mockInterfaceType == null)
            {
                errorMessage = $"No control mock type defined for control type '{controlInfo.GetType().Name}'.";
                return false;
            }

            // Event names are matched ordinally, so a case difference between the script name and
            // the attribute counts as "no event mock".
            var eventAttribute = controlInfo.GetType()
                .GetCustomAttributes(typeof(AssociatedEventAttribute), true)
                .Cast<AssociatedEventAttribute>()
                .FirstOrDefault(e => string.Equals(e.Name, controlEventScript?.Name, StringComparison.Ordinal));

            if (eventAttribute?.MockType == null)
            {
                errorMessage = $"No event mock type defined for event '{controlEventScript?.Name}' on control type '{controlInfo.GetType().Name}'.";
                return false;
            }

            // The handler is optional. Without MockHandlerAttribute on the event mock type, the
            // type-based validation below is used.
            var mockHandlerType = eventAttribute.MockType.GetCustomAttributes(typeof(MockHandlerAttribute), true)
                .Cast<MockHandlerAttribute>()
                .FirstOrDefault()?.HandlerType;

            // The handler type is created with its parameterless constructor. The instance path is
            // used only if it is a MockHandler, can create instances, and actually creates one for
            // this package and control.
            if (mockHandlerType != null &&
                Activator.CreateInstance(mockHandlerType) is MockHandler mockHandler &&
                mockHandler.CanCreateInstance &&
                mockHandler.TryCreateInstance(package, controlInfo, out var mockInstance))
            {
                return validator.TryValidateEventScript(script, mockInterfaceType, mockInstance, out errorMessage);
            }

            // Fallback when no instance can be made: validation uses the event's mock type.
            return validator.TryValidateEventScript(script, mockInterfaceType, eventAttribute.MockType, out errorMessage);
        }

        /// <summary>
        /// Builds one line of local declarations with a default value for each parameter type. For
        /// example, String "name", Number "count" and Boolean "flag" give "local name = ''; local
        /// count = 0; local flag = false; " followed by a line break.
        /// </summary>
        private static string BuildFunctionValidationPrefix(FunctionScriptInfo functionScript)
        {
            var builder = new StringBuilder();
            // A function with no parameters still gets a prefix: a single empty line.
            foreach (var parameter in functionScript?.Parameters ?? new FunctionScriptParameterInfoCollection())
            {
                if (parameter == null || parameter.ParameterName.IsNullOrWhiteSpace())
                {
                    continue;
                }

                // Only String, Number and Boolean get a declaration. Other parameter types, and
                // parameters with blank names, are left out.
                if (parameter.ParameterType == FunctionScriptParameterType.String)
                {
                    builder.Append($"local {parameter.ParameterName} = ''; ");
                    continue;
                }

                if (parameter.ParameterType == FunctionScriptParameterType.Number)
                {
                    builder.Append($"local {parameter.ParameterName} = 0; ");
                    continue;
                }

                if (parameter.ParameterType == FunctionScriptParameterType.Boolean)
                {
                    builder.Append($"local {parameter.ParameterName} = false; ");
                }
            }

            // The trailing line break puts the script body on its own line after the declarations.
            builder.AppendLine();
            return builder.ToString();
        }

        /// <summary>
        /// Describes a script for error messages using its kind, its name and, where known, its
        /// screen, control or data element.
        /// </summary>
        private static string BuildScriptContext(Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject> scriptTuple)
        {
            var scriptInfo = scriptTuple?.Item3;
            // The script's Name is used when set. Otherwise its type name, or "UnknownScript" when
            // there is no script.
            var scriptName = scriptInfo?.Name.IsNotNullOrEmpty() == true
                ? scriptInfo.Name
                : scriptInfo?.GetType().Name ?? "UnknownScript";

            switch (scriptInfo)
            {
                case ActivationScriptInfo _:
                    var screenName = scriptTuple?.Item1?.Title ?? "<unknown screen>";
                    return $"activation script '{scriptName}' on screen '{screenName}'";

                case GlobalEventScriptInfo _:
                    return $"global event script '{scriptName}'";

                case ControlEventScriptInfo _ when scriptTuple.Item2 is ControlInfo controlInfo:
                    var controlName = controlInfo.Name.IsNotNullOrEmpty() ? controlInfo.Name : controlInfo.GetDisplayName();
                    var screenSuffix = scriptTuple.Item1?.Title;
                    var templateSuffix = scriptTuple.Item4 == null ? string.Empty : $" (template of '{scriptTuple.Item4.GetType().Name}')";
                    var screenInfix = screenSuffix.IsNotNullOrEmpty() ? $" on screen '{screenSuffix}'" : string.Empty;
                    return $"control event script '{scriptName}' for control '{controlName}'{screenInfix}{templateSuffix}";

                case DataEventScriptInfo _ when scriptTuple.Item2 is DataElementInfo dataElement:
                    return $"data event script '{scriptName}' for data element '{dataElement.Name}'";

                case TimerScriptInfo _:
                    return $"timer script '{scriptName}'";

                case FunctionScriptInfo _:
                    return $"function script '{scriptName}'";

                default:
                    return $"script '{scriptName}'";
            }
        }

        /// <summary>
        /// Registers block types from this assembly once per process with double-checked locking.
        /// The first check avoids the lock after registration, and the second stops two threads
        /// from both registering.
        /// </summary>
        private static void EnsureBlocksRegisteredForPreflight()
        {
            // Fast path once registration is done.
            if (_blocksRegistered)
            {
                return;
            }

            // Threads that reach this point at the same time are serialized. Only the first one
            // registers.
            lock (_blocksRegistrationLock)
            {
                if (_blocksRegistered)
                {
                    return;
                }

                Blockx.RegisterAllInExecutingAssembly(new[] { Assembly.GetExecutingAssembly() });
                _blocksRegistered = true;
            }
        }

        /// <summary>
        /// Deserializes one JSON object into the target type with an error handler that marks each
        /// error as handled. Deserialization therefore keeps going, and every bad value is
        /// collected as "'&lt;path&gt;' - &lt;message&gt;".
        /// </summary>
        private static IEnumerable<string> CollectDeserializationErrors(JObject jsonObject, Type targetType)
        {
            var messages = new List<string>();
            var settings = JsonHelper.CreateSettings();
            // Each error uses its innermost exception's message, and its path is made absolute so
            // it points into the whole document.
            settings.Error += (_, args) =>
            {
                var rootError = args.ErrorContext.Error.GetBaseException() ?? args.ErrorContext.Error;
                var relativePath = args.ErrorContext.Path;
                // For example, an object at "Screens[0]" with an error at "Width" gives
                // "Screens[0].Width". A path that already starts with the object's path is kept,
                // and an empty one becomes the object's path.
                var absolutePath = string.IsNullOrWhiteSpace(relativePath)
                    ? jsonObject.Path
                    : relativePath.StartsWith(jsonObject.Path, StringComparison.Ordinal)
                        ? relativePath
                        : jsonObject.Path + "." + relativePath;
                messages.Add($"'{absolutePath}' - {rootError.Message}");
                // Marking the error handled makes the serializer skip the bad member and go on,
                // instead of throwing on the first error.
                args.ErrorContext.Handled = true;
            };

            try
            {
                var serializer = JsonSerializer.Create(settings);
                jsonObject.ToObject(targetType, serializer);
            }
            catch (Exception ex)
            {
                // An exception that still escapes is recorded only if no handled error was
                // collected. Otherwise the specific messages are enough.
                if (messages.Count == 0)
                {
                    var rootError = ex.GetBaseException() ?? ex;
                    messages.Add($"'{jsonObject.Path}' - {rootError.Message}");
                }
            }

            return messages;
        }

        /// <summary>
        /// Returns the JSON property names the contract resolver maps for a type, cached per type.
        /// A type that does not resolve to an object contract gets an empty set, which makes every
        /// property on such an object count as unknown.
        /// </summary>
        private static HashSet<string> GetSerializablePropertyNames(
            Type type,
            IContractResolver contractResolver,
            IDictionary<Type, HashSet<string>> propertyNameCache)
        {
            // Cached sets are returned as they are, so callers must not change them.
            if (propertyNameCache.TryGetValue(type, out var cachedNames))
            {
                return cachedNames;
            }

            var propertyNames = new HashSet<string>(StringComparer.Ordinal);
            // Uses the serializer's contract, so renamed or ignored members are handled exactly as
            // in real deserialization.
            if ((contractResolver?.ResolveContract(type) is JsonObjectContract objectContract))
            {
                foreach (var jsonProperty in objectContract.Properties)
                {
                    propertyNames.Add(jsonProperty.PropertyName);
                }
            }

            // Empty sets are cached too, so the contract is resolved at most once per type per
            // call.
            propertyNameCache[type] = propertyNames;
            return propertyNames;
        }

        /// <summary>
        /// Union of the property names of every concrete type in the base type's assembly that
        /// derives from it, plus the base's own names. Used when a type name cannot be resolved.
        /// The result is cached per base type.
        /// </summary>
        private static HashSet<string> GetSerializablePropertyNamesForTypeFamily(
            Type baseType,
            IContractResolver contractResolver,
            IDictionary<Type, HashSet<string>> propertyNameCache,
            IDictionary<Type, HashSet<string>> familyPropertyNameCache)
        {
            if (familyPropertyNameCache.TryGetValue(baseType, out var cachedNames))
            {
                return cachedNames;
            }

            var propertyNames = new HashSet<string>(StringComparer.Ordinal);
            // Only the base type's own assembly is scanned, so subclasses defined in other
            // assemblies are not part of the family.
            foreach (var concreteType in GetConcreteAssignableTypes(baseType))
            {
                propertyNames.UnionWith(GetSerializablePropertyNames(concreteType, contractResolver, propertyNameCache));
            }

            // The base's own names are added too, which matters when the base is abstract and so
            // not in the concrete list.
            propertyNames.UnionWith(GetSerializablePropertyNames(baseType, contractResolver, propertyNameCache));
            familyPropertyNameCache[baseType] = propertyNames;
            return propertyNames;
        }

        /// <summary>
        /// Non-abstract types in the base type's assembly that are assignable to it, the base
        /// itself included when it is concrete. Types that fail to load are dropped.
        /// </summary>
        private static IEnumerable<Type> GetConcreteAssignableTypes(Type baseType)
        {
            if (baseType == null || baseType.Assembly == null)
            {
                return Enumerable.Empty<Type>();
            }

            try
            {
                // GetTypes runs right away, so a load failure is caught below. The filter itself
                // is applied lazily when the result is enumerated.
                return baseType.Assembly
                    .GetTypes()
                    .Where(type => type != null && !type.IsAbstract && baseType.IsAssignableFrom(type));
            }
            catch (ReflectionTypeLoadException ex)
            {
                // After a partial load failure, the types that did load are still used. The null
                // entries for failed types are filtered out.
                return ex.Types
                    .Where(type => type != null && !type.IsAbstract && baseType.IsAssignableFrom(type));
            }
        }

        /// <summary>
        /// Deserializes each entry of Data.Elements on its own as a DataElementInfo, and reports
        /// the ones that throw with their name, type name and index. It works even when the whole
        /// package cannot be loaded.
        /// </summary>
        private static List<CompilePackageReportMessage> ValidateDataElementDeserialization(string packageJson)
        {
            var messages = new List<CompilePackageReportMessage>();
            if (string.IsNullOrWhiteSpace(packageJson))
            {
                return messages;
            }

            try
            {
                var packageObject = JObject.Parse(packageJson);
                // A missing Data.Elements, or one that is not an array, gives no messages.
                if (!(packageObject.SelectToken("Data.Elements") is JArray dataElements))
                {
                    return messages;
                }

                // Uses the same settings as normal loading, so an element fails here exactly when
                // it would fail during full deserialization.
                var serializer = JsonSerializer.Create(JsonHelper.CreateSettings());
                for (var i = 0; i < dataElements.Count; i++)
                {
                    var element = dataElements[i];
                    // Tries the long property names first, then the short keys "n" and "et", then
                    // a fallback such as "Element[4]" or "Unknown". An entry that is not an object
                    // throws here, outside the per-element catch, which ends the loop.
                    var name = element["Name"]?.Value<string>() ?? element["n"]?.Value<string>() ?? $"Element[{i}]";
                    var typeName = element["ElementTypeName"]?.Value<string>() ?? element["et"]?.Value<string>() ?? "Unknown";

                    // Each element has its own catch, so every bad element is listed, not just the
                    // first one.
                    try
                    {
                        element.ToObject<DataElementInfo>(serializer);
                    }
                    catch (Exception ex)
                    {
                        var message = $"Failed to deserialize data element '{name}' (Type: '{typeName}') at Data.Elements[{i}]: {ex.Message}";
                        messages.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "DESERIALIZATION_ERROR",
                            Message = message,
                            SourceType = string.Empty
                        });
                    }
                }
            }
            catch
            {
                // Ignore errors while parsing, serious errors will be caught by normal deserialization
            }

            return messages;
        }

        /// <summary>
        /// Checks connection-based resources, except hub resources: each needs a non-empty
        /// ConnectionId that exists in the package's connections. Each failure gives one error with
        /// a suggested fix.
        /// </summary>
        private static List<CompilePackageReportMessage> RunResourceConnectionValidation(PackageInfo package)
        {
            var messages = new List<CompilePackageReportMessage>();
            if (package?.Resources == null)
            {
                return messages;
            }

            foreach (var resource in package.Resources)
            {
                // Only ConnectionResourceInfo instances are checked, and hub resources are skipped
                // even though they are connection resources.
                if (!(resource is ConnectionResourceInfo connectionResource)
                    || resource is HubResourceInfo)
                {
                    continue;
                }

                var resourceType = resource.GetType().Name;
                var resourceLabel = resource.Name.IsNotNullOrEmpty()
                    ? resource.Name
                    : resource.ID.IsNotNullOrEmpty() ? resource.ID : "<unnamed>";
                var connectionId = connectionResource.ConnectionId;

                // Blank IDs are reported and the lookup is skipped.
                if (connectionId.IsNullOrWhiteSpace())
                {
                    messages.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "INVALID_RESOURCE_CONNECTION",
                        Message = $"Resource '{resourceLabel}' of type '{resourceType}' has no connection assigned (ConnectionId is empty). " +
                                  $"This resource type requires a connection to load its content. " +
                                  $"FIX: assign a valid connection to the resource, or add the missing connection to the package's connections.",
                        SourceType = resource.GetType().FullName ?? string.Empty
                    });
                    continue;
                }

                // With no connection collection the lookup gives null, so the resource is reported
                // as pointing at a missing connection.
                var connection = package.Connections?[connectionId];
                if (connection == null)
                {
                    messages.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "INVALID_RESOURCE_CONNECTION",
                        Message = $"Resource '{resourceLabel}' of type '{resourceType}' references connection ID '{connectionId}' which does not exist in the package's connections. " +
                                  $"FIX: add the missing connection, or point the resource at an existing connection ID.",
                        SourceType = resource.GetType().FullName ?? string.Empty
                    });
                }
            }

            return messages;
        }

        /// <summary>
        /// Converts the layout validator's findings into report messages tagged with the LAYOUT
        /// category, as errors when promoted and as warnings otherwise.
        /// </summary>
        private static List<CompilePackageReportMessage> RunLayoutValidation(string inputJson, bool promoteToError)
        {
            return LayoutValidator.Validate(inputJson)
                .Select(f => new CompilePackageReportMessage
                {
                    Type = promoteToError ? nameof(CompilePackageReportMessageType.Error) : nameof(CompilePackageReportMessageType.Warning),
                    Code = f.Code,
                    Category = "LAYOUT",
                    Message = f.Message,
                    SourceType = f.SourceType
                }).ToList();
        }

        /// <summary>
        /// Reports each data element with a blank Name. When there is exactly one unnamed element
        /// and exactly one name that query steps use but no element has, the message suggests that
        /// name.
        /// </summary>
        private static List<CompilePackageReportMessage> RunElementNameValidation(PackageInfo package)
        {
            var messages = new List<CompilePackageReportMessage>();
            if (package?.Data?.Elements == null)
            {
                return messages;
            }

            var elements = package.Data.Elements;
            // Blank includes whitespace-only names. If there are none, the method returns before
            // building any lookup sets.
            var emptyNamedElements = elements.Where(e => string.IsNullOrWhiteSpace(e.Name)).ToList();
            if (emptyNamedElements.Count == 0)
            {
                return messages;
            }

            // Existing names are compared ignoring case, so a reference in different case counts
            // as existing.
            var existingNames = new HashSet<string>(elements.Select(e => e.Name).Where(n => !string.IsNullOrWhiteSpace(n)), StringComparer.OrdinalIgnoreCase);
            // Collects source names used by query "add source" steps that match no element,
            // without duplicates and ignoring case.
            var referencedMissingNames = elements.OfType<QueryListElementInfo>()
                .Where(q => q.AppliedSteps != null)
                .SelectMany(q => q.AppliedSteps.OfType<QueryListElementAppliedStepAddSourceInfo>())
                .Select(s => s.Source)
                .Where(s => !string.IsNullOrWhiteSpace(s) && !existingNames.Contains(s))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            foreach (var element in emptyNamedElements)
            {
                // Lists the element's column names, when it has any, so a nameless element can
                // still be identified.
                var columnsHint = element is ListElementInfo listElement && listElement.Columns != null && listElement.Columns.Count > 0
                    ? $", columns: {string.Join(", ", listElement.Columns.Select(c => c.Name))}"
                    : string.Empty;

                // For example, one unnamed element plus one unmatched reference "Orders" gives
                // "FIX: set Name to 'Orders'". Any other combination gives the generic advice.
                var repairHint = emptyNamedElements.Count == 1 && referencedMissingNames.Count == 1
                    ? $"FIX: set Name to '{referencedMissingNames[0]}' — a dataflow references this name and no element carries it."
                    : "FIX: set a non-empty Name on this element matching how other parts of the project reference it.";

                messages.Add(new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = "EMPTY_ELEMENT_NAME",
                    Message = $"Data element (type {element.GetType().Name}{columnsHint}) has no Name. " +
                              $"Unnamed elements cannot be referenced by dataflows, bindings, or edit operations. {repairHint}",
                    SourceType = element.GetType().FullName ?? string.Empty
                });
            }

            return messages;
        }

        /// <summary>
        /// Runs the applied steps of every query list element through a script evaluator on a clone
        /// of the package data. Any exception is recorded as an error for that element, and each
        /// element's timing is printed as progress.
        /// </summary>
        private static List<CompilePackageReportMessage> RunDataflowValidation(PackageInfo package)
        {
            var messages = new List<CompilePackageReportMessage>();

            if (package?.Data?.Elements == null)
            {
                return messages;
            }

            var queryElements = package.Data.Elements.OfType<QueryListElementInfo>();
            foreach (var queryElement in queryElements)
            {
                // Query elements without steps have nothing to run.
                if (queryElement.AppliedSteps == null || queryElement.AppliedSteps.Count == 0)
                {
                    continue;
                }

                var stopwatch = Stopwatch.StartNew();
                try
                {
                    // Runs on the package's own query element before the scripts are built, and
                    // its parameters feed the execution context below.
                    queryElement.AddParameters();
                    var scriptsResult = queryElement.CreateScriptsUntilAppliedStep(null);
                    var functionsString = scriptsResult.Item1;
                    var stepName = scriptsResult.Item2;
                    var additionalScripts = scriptsResult.Item3;

                    // The evaluator gets a clone of the data, so script runs act on the copy.
                    var preparedData = package.Data.Clone() as DataInfo;
                    var parameterInfo = queryElement.Parameters.GetFinalValues();
                    var executionContext = new QueryListElementExecutionContext(queryElement.Name, parameterInfo);

                    // The cloned data is added to the interpreter's globals as "Data" when the
                    // evaluator is initialized.
                    var evaluator = new ScriptEvaluator()
                        .Initialize(interpreter =>
                        {
                            interpreter.AddToGlobals("Data", new MainUserData(preparedData));
                        });

                    // Helper scripts from the build step are added before the main function is
                    // evaluated.
                    additionalScripts.ForEach(s => evaluator.AddScript(s));
                    // Evaluates up to the step name returned by the build step, passing null for
                    // the step, which the build step also received.
                    evaluator.EvalFunction(
                        functionsString,
                        stepName,
                        false,
                        null,
                        new QueryListElementUserData(queryElement),
                        executionContext);

                    stopwatch.Stop();
                    WriteProgress($"Dataflow '{queryElement.Name}' completed ({stopwatch.Elapsed.TotalSeconds:F2}s)");
                }
                catch (Exception exception)
                {
                    // The failure is timed and printed too, then reported with the exception
                    // message only.
                    stopwatch.Stop();
                    WriteProgress($"Dataflow '{queryElement.Name}' failed ({stopwatch.Elapsed.TotalSeconds:F2}s)");
                    messages.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "DATAFLOW_VALIDATION_FAILED",
                        Message = $"Dataflow validation failed for '{queryElement.Name}': {exception.Message}",
                        SourceType = queryElement.GetType().FullName ?? string.Empty
                    });
                }
            }

            return messages;
        }

        /// <summary>
        /// Checks bindings on controls of UI packages: each screen's controls, the children of
        /// their Template and RuleBasedTemplates (with the bound list's columns as allowed names),
        /// and the children of live tiles (without template columns).
        /// </summary>
        private static List<CompilePackageReportMessage> RunBindingValidation(PackageInfo package)
        {
            var messages = new List<CompilePackageReportMessage>();
            // Non-UI packages, or packages with no screens, give no binding messages.
            if (package?.Type != PackageInfoTypes.UI || package.Screens == null)
            {
                return messages;
            }

            foreach (var screen in package.Screens)
            {
                var screenName = screen.Title ?? string.Empty;

                foreach (var control in screen.Controls)
                {
                    // The control itself is checked outside any template, so its bindings must
                    // name data elements.
                    ValidateControlBindings(control, package, messages, templateColumns: null, screenName);

                    // Source, Template and RuleBasedTemplates are found by reflection, so any
                    // control type with those public properties takes part.
                    var sourceProp = control.GetType().GetProperty("Source");
                    var templateProperty = control.GetType().GetProperty("Template");
                    // Template children are checked only when the control also has a Source
                    // property. Their single-name bindings may then use the bound list's columns.
                    if (templateProperty?.GetValue(control) is TemplateInfo template && sourceProp != null)
                    {
                        var sourceValue = sourceProp.GetValue(control) as string;
                        var templateColumns = ResolveTemplateColumns(sourceValue, package);

                        foreach (var templateChild in template.Controls)
                        {
                            ValidateControlBindings(templateChild, package, messages, templateColumns, screenName);
                        }
                    }

                    // Each rule's template children get the same column set as the main template.
                    // Rules without a template or controls are skipped.
                    var ruleBasedTemplatesProperty = control.GetType().GetProperty("RuleBasedTemplates");
                    if (ruleBasedTemplatesProperty?.GetValue(control) is RuleBasedTemplateInfoCollection ruleBasedTemplates && sourceProp != null)
                    {
                        var sourceValue = sourceProp.GetValue(control) as string;
                        var templateColumns = ResolveTemplateColumns(sourceValue, package);
                        foreach (var rule in ruleBasedTemplates)
                        {
                            if (rule.Template?.Controls == null)
                            {
                                continue;
                            }
                            foreach (var templateChild in rule.Template.Controls)
                            {
                                ValidateControlBindings(templateChild, package, messages, templateColumns, screenName);
                            }
                        }
                    }

                    // The first property whose type is LiveTileInfoCollection, or derives from it,
                    // is used.
                    var liveTilesProperty = control.GetType().GetProperties().FirstOrDefault(p =>
                        p.PropertyType == typeof(LiveTileInfoCollection) ||
                        p.PropertyType.GetBaseTypes().Contains(typeof(LiveTileInfoCollection)));
                    if (liveTilesProperty?.GetValue(control) is LiveTileInfoCollection liveTiles)
                    {
                        foreach (var tile in liveTiles)
                        {
                            foreach (var tileChild in tile.Controls)
                            {
                                // Live tile children get no template columns, so their bindings
                                // must name data elements.
                                ValidateControlBindings(tileChild, package, messages, templateColumns: null, screenName);
                            }
                        }
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Gives the column names of the list element that a Source binding points at. A blank
        /// source, a value that does not parse, or an element that is not a list with columns gives
        /// null.
        /// </summary>
        private static HashSet<string> ResolveTemplateColumns(string sourceValue, PackageInfo package)
        {
            if (sourceValue.IsNullOrEmpty())
            {
                return null;
            }

            var binding = DesignerBinding.Parse(sourceValue);
            if (binding == null)
            {
                return null;
            }

            // Column names are compared case-sensitively when template bindings are checked
            // against them.
            if (package.Data.Elements[binding.ElementName] is ListElementInfo listElement && listElement.Columns != null)
            {
                var columns = new HashSet<string>(StringComparer.Ordinal);
                foreach (var col in listElement.Columns)
                {
                    columns.Add(col.Name);
                }
                return columns;
            }

            return null;
        }

        /// <summary>
        /// Checks every readable string property of one control: color fields, script expressions,
        /// bindings embedded in text, binding look-alikes, and whether each binding's element,
        /// index and column exist. After that it checks Format, ConditionalFormatting and TableGrid
        /// Columns. All errors are appended to result.
        /// </summary>
        private static void ValidateControlBindings(ControlInfo control, PackageInfo package, List<CompilePackageReportMessage> result, HashSet<string> templateColumns, string screenName)
        {
            var controlTypeName = control.GetType().Name;
            var controlName = control.Name.IsNotNullOrEmpty() ? control.Name : control.GetDisplayName();

            foreach (var property in control.GetType().GetProperties())
            {
                // Only readable string properties are inspected.
                if (property.PropertyType != typeof(string) || !property.CanRead)
                {
                    continue;
                }

                string value;
                // A getter that throws skips the property instead of failing the control.
                try
                {
                    value = property.GetValue(control) as string;
                }
                catch
                {
                    continue;
                }

                if (value.IsNullOrEmpty())
                {
                    continue;
                }

                // Color fields are checked only as colors and never as bindings.
                if (IsColorField(property))
                {
                    ValidateColorProperty(control, property, value, result, controlTypeName, controlName, screenName);
                    continue;
                }

                // "#{...}#" expressions are refused in control properties. For example, "Hello
                // #{name}#" is reported with the expression quoted.
                if (ContainsScriptExpression(value))
                {
                    var scriptMatch = Regex.Match(value, @"#\{[^}]*\}#");
                    result.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "INVALID_TEXT_SCRIPT_EXPRESSION",
                        Message = $"Property {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') contains a '#{{...}}#' script expression: '{TrimForReport(scriptMatch.Value, 200)}'. Script expressions are only allowed in data source, connection, and resource fields (such as a Webpage data source URI), NOT in visual control properties. " +
                                  $"FIX: replace the script with a static value, a binding like '{{ElementName}}' or '{{ElementName.ColumnName}}', or compute the value in a control event script and assign it to the property. " +
                                  $"Found in value: '{TrimForReport(value, 200)}'.",
                        SourceType = control.GetType().FullName ?? string.Empty
                    });
                    continue;
                }

                // A value that parses as a binding is checked against the data below. Anything
                // else may still contain binding-like text.
                var binding = DesignerBinding.Parse(value);
                if (binding == null)
                {
                    // These two properties hold JSON with braces of their own, so their text is
                    // not searched for embedded bindings. Each has its own check.
                    if (property.Name == "ConditionalFormatting" || (control is TableGridInfo && property.Name == "Columns"))
                    {
                        continue;
                    }

                    // Finds brace groups without nested braces, such as "{Orders[0].Total}" inside
                    // "Total: {Orders[0].Total}".
                    var matches = Regex.Matches(value, @"\{[^{}]+\}");
                    var foundEmbedded = false;
                    foreach (Match m in matches)
                    {
                        if (DesignerBinding.Parse(m.Value) != null)
                        {
                            result.Add(new CompilePackageReportMessage
                            {
                                Type = nameof(CompilePackageReportMessageType.Error),
                                Code = "BINDING_VALIDATION_FAILED",
                                Message = $"Property {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') contains embedded binding '{m.Value}' inside text '{value}'. Bindings must be the entire property value, not mixed with text.",
                                SourceType = control.GetType().FullName ?? string.Empty
                            });
                            foundEmbedded = true;
                            break;
                        }
                    }

                    // Look-alike checks run only when no real binding was found, and at most one
                    // look-alike error is reported per property.
                    if (!foundEmbedded)
                    {
                        foreach (Match m in matches)
                        {
                            var inner = m.Value.Substring(1, m.Value.Length - 2);

                            // For example, "{Price*Qty}" is flagged for its arithmetic operator.
                            if (Regex.IsMatch(inner, @"[*/+]"))
                            {
                                result.Add(new CompilePackageReportMessage
                                {
                                    Type = nameof(CompilePackageReportMessageType.Error),
                                    Code = "INVALID_BINDING_EXPRESSION",
                                    Message = $"Property {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') contains '{m.Value}' which looks like an attempted binding expression. Bindings only support '{{ElementName[index].ColumnName}}' — arithmetic operators (*, /, +) and chained references are not allowed. " +
                                              $"FIX: compute the value in a control event script (e.g. data.MyVar = data.X[0].A * data.X[0].B / 100) and bind to that scalar variable, or add a precomputed column to the data source. " +
                                              $"Found in value: '{TrimForReport(value, 200)}'.",
                                    SourceType = control.GetType().FullName ?? string.Empty
                                });
                                break;
                            }

                            // For example, "{Orders[0].Due Date}" matches the "name[index]."
                            // prefix pattern but did not parse as a binding, so it is reported as
                            // invalid syntax.
                            if (Regex.IsMatch(inner, @"^[A-Za-z_]\w*(\[\d+\])?\."))
                            {
                                result.Add(new CompilePackageReportMessage
                                {
                                    Type = nameof(CompilePackageReportMessageType.Error),
                                    Code = "INVALID_BINDING_EXPRESSION",
                                    Message = $"Property {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') contains '{m.Value}' which looks like an attempted binding but is not valid syntax. Bindings must be '{{ElementName[index].ColumnName}}' with element and column names made of letters, digits, and underscores only — no spaces, no chained dots, no method calls, no extra characters. " +
                                              $"FIX: rename any column with a space (e.g. 'Due Date' -> 'DueDate') in the data source, remove method calls and chained accesses, and use a single '[index].column' path. " +
                                              $"Found in value: '{TrimForReport(value, 200)}'.",
                                    SourceType = control.GetType().FullName ?? string.Empty
                                });
                                break;
                            }
                        }
                    }

                    continue;
                }

                // Inside templates, a binding with no path and no index may name either a template
                // column or a data element.
                if (templateColumns != null && binding.Path.IsNullOrEmpty() && binding.Index < 0)
                {
                    if (!templateColumns.Contains(binding.ElementName) && package.Data.Elements[binding.ElementName] == null)
                    {
                        result.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "BINDING_VALIDATION_FAILED",
                            Message = $"Binding '{value}' on {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') references unknown column or data source '{binding.ElementName}'.",
                            SourceType = control.GetType().FullName ?? string.Empty
                        });
                    }

                    continue;
                }

                // Outside that case, the binding must name an existing data element.
                var element = package.Data.Elements[binding.ElementName];
                if (element == null)
                {
                    result.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "BINDING_VALIDATION_FAILED",
                        Message = $"Binding '{value}' on {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') references non-existent data source '{binding.ElementName}'.",
                        SourceType = control.GetType().FullName ?? string.Empty
                    });
                    continue;
                }

                // Index and path are allowed only on list elements. A scalar with either one is
                // reported, and both errors can appear for the same binding.
                var isList = element is IListElement;
                if (!isList && binding.Index >= 0)
                {
                    result.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "BINDING_VALIDATION_FAILED",
                        Message = $"Binding '{value}' on {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') uses index [{binding.Index}] on scalar variable '{binding.ElementName}'.",
                        SourceType = control.GetType().FullName ?? string.Empty
                    });
                }

                if (!isList && binding.Path.IsNotNullOrEmpty())
                {
                    result.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "BINDING_VALIDATION_FAILED",
                        Message = $"Binding '{value}' on {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') accesses property '{binding.Path}' on scalar variable '{binding.ElementName}'.",
                        SourceType = control.GetType().FullName ?? string.Empty
                    });
                }

                // Columns are checked only for ListElementInfo with a column list. Other list
                // element types, or lists without columns, accept any path.
                if (isList && binding.Path.IsNotNullOrEmpty())
                {
                    if (element is ListElementInfo listElement && listElement.Columns != null && !listElement.Columns.Any(c => string.Equals(c.Name, binding.Path, StringComparison.Ordinal)))
                    {
                        result.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "BINDING_VALIDATION_FAILED",
                            Message = $"Binding '{value}' on {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') references non-existent column '{binding.Path}' in data source '{binding.ElementName}'.",
                            SourceType = control.GetType().FullName ?? string.Empty
                        });
                    }
                }
            }

            // Runs once per control after the property loop, with the same screen and control
            // labels.
            ValidateFormatProperty(control, result, controlTypeName, controlName, screenName);
            ValidateConditionalFormattingBindings(control, package, result, templateColumns, screenName);
            ValidateTableGridColumnsJson(control, result, controlTypeName, controlName, screenName);
        }

        /// <summary>
        /// Only TableGrid controls are checked: a non-blank Columns value must parse as JSON.
        /// Parser errors quote the reader's message and the first 200 characters of the value.
        /// </summary>
        private static void ValidateTableGridColumnsJson(ControlInfo control, List<CompilePackageReportMessage> result, string controlTypeName, string controlName, string screenName)
        {
            if (!(control is TableGridInfo tableGrid))
            {
                return;
            }

            var columnsValue = tableGrid.Columns;
            if (string.IsNullOrWhiteSpace(columnsValue))
            {
                return;
            }

            try
            {
                // Only parsing is checked here. The shape of the columns is not examined.
                JToken.Parse(columnsValue);
            }
            catch (JsonReaderException ex)
            {
                result.Add(new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = "INVALID_INNER_JSON",
                    Message = $"Property {controlTypeName}.Columns (Screen: '{screenName}', Control: '{controlName}') contains JSON that does not parse: \"{ex.Message}\". " +
                              $"FIX: read the parser message above for the exact location and cause (missing comma, unclosed brace/bracket, invalid escape, etc.). One common cause for AI-generated content is over-escaping such as '\\\\u0022' instead of '\\u0022' or '\\\"', which leaves a literal backslash where a quote was intended. " +
                              $"Found in value: '{TrimForReport(columnsValue, 200)}'.",
                    SourceType = control.GetType().FullName ?? string.Empty
                });
            }
            catch (Exception ex)
            {
                result.Add(new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = "INVALID_INNER_JSON",
                    Message = $"Property {controlTypeName}.Columns (Screen: '{screenName}', Control: '{controlName}') contains unparseable JSON: \"{ex.Message}\". Found in value: '{TrimForReport(columnsValue, 200)}'.",
                    SourceType = control.GetType().FullName ?? string.Empty
                });
            }
        }

        /// <summary>
        /// True when the value contains "#{", any characters other than "}", then "}#". For
        /// example, "#{x}#" matches, while "#{a}b}#" does not, because the closing "}" is not
        /// followed by "#".
        /// </summary>
        private static bool ContainsScriptExpression(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return Regex.IsMatch(value, @"#\{[^}]*\}#");
        }

        /// <summary>
        /// A property counts as a color field if it has an editor whose type name starts with
        /// NullableColorEditor's full name, or if it has a ProjectColorAttribute without a
        /// converter type.
        /// </summary>
        private static bool IsColorField(PropertyInfo property)
        {
            if (property == null)
            {
                return false;
            }

            // A prefix match works because the editor type name stored in the attribute can be
            // assembly-qualified, and that form still begins with the type's full name.
            var nullableEditorType = typeof(NullableColorEditor).FullName;
            foreach (var a in property.GetCustomAttributes<EditorAttribute>(true))
            {
                if (a.EditorTypeName != null && nullableEditorType != null && a.EditorTypeName.StartsWith(nullableEditorType, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            // A ProjectColorAttribute with a converter type does not count. That property is then
            // treated like any other string.
            var projectColorAttribute = property.GetCustomAttribute<ProjectColorAttribute>(true);
            if (projectColorAttribute != null && projectColorAttribute.ConvertorType == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A color field must not contain braces and must parse as a solid color or gradient. The
        /// helper's exception message goes into the error.
        /// </summary>
        private static void ValidateColorProperty(ControlInfo control, PropertyInfo property, string value, List<CompilePackageReportMessage> result, string controlTypeName, string controlName, string screenName)
        {
            if (value.IsNullOrEmpty())
            {
                return;
            }

            // Any "{" or "}" is refused. Bindings are not supported in color fields.
            if (value.IndexOfAny(new[] { '{', '}' }) >= 0)
            {
                result.Add(new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = "INVALID_COLOR_VALUE",
                    Message = $"Color field {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}') does not support bindings or embedded expressions. Value: '{TrimForReport(value, 120)}'.",
                    SourceType = control.GetType().FullName ?? string.Empty
                });
                return;
            }

            try
            {
                // Only the exception matters here. The parsed color itself is ignored.
                ColorHelper.GetSolidColorOrGradientFromAString(value);
            }
            catch (Exception ex)
            {
                result.Add(new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = "INVALID_COLOR_VALUE",
                    Message = $"Invalid color value '{TrimForReport(value, 120)}' on {controlTypeName}.{property.Name} (Screen: '{screenName}', Control: '{controlName}'): {ex.Message}",
                    SourceType = control.GetType().FullName ?? string.Empty
                });
            }
        }

        /// <summary>
        /// If the control has a public string property named Format with a non-empty value, it must
        /// be accepted by FormatConverter.TryParse.
        /// </summary>
        private static void ValidateFormatProperty(ControlInfo control, List<CompilePackageReportMessage> result, string controlTypeName, string controlName, string screenName)
        {
            var formatProperty = control.GetType().GetProperty("Format");
            if (formatProperty == null || formatProperty.PropertyType != typeof(string))
            {
                return;
            }

            string value;
            try
            {
                value = formatProperty.GetValue(control) as string;
            }
            catch
            {
                return;
            }

            if (value.IsNullOrEmpty())
            {
                return;
            }

            // An invalid format is reported with the binding-validation code, with the value cut
            // to 80 characters.
            if (!FormatConverter.TryParse(value, out _))
            {
                result.Add(new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = "BINDING_VALIDATION_FAILED",
                    Message = $"Invalid Format '{TrimForReport(value, 80)}' on {controlTypeName} (Screen: '{screenName}', Control: '{controlName}').",
                    SourceType = control.GetType().FullName ?? string.Empty
                });
            }
        }

        /// <summary>
        /// Parses the control's ConditionalFormatting and checks every data source and column named
        /// in rule conditions and then blocks. When parsing fails, it explains the failure and says
        /// whether removing outer braces would help.
        /// </summary>
        private static void ValidateConditionalFormattingBindings(ControlInfo control, PackageInfo package, List<CompilePackageReportMessage> result, HashSet<string> templateColumns, string screenName)
        {
            if (control.ConditionalFormatting.IsNullOrEmpty())
            {
                return;
            }

            var controlTypeName = control.GetType().Name;
            var controlName = control.Name.IsNotNullOrEmpty() ? control.Name : control.GetDisplayName();

            // A null model means the value could not be parsed. Outer braces are then tested to
            // give a more specific message.
            var model = ConditionalFormattingConverter.FromJsonRepresentation(control.ConditionalFormatting);
            if (model == null)
            {
                var trimmed = control.ConditionalFormatting.Trim();
                string cause;
                // For example, '{"r":[...],"t":true}' fails. Stripping the outer braces gives
                // '"r":[...],"t":true', which parses, so the message says to remove them.
                if (trimmed.StartsWith("{", StringComparison.Ordinal) && trimmed.EndsWith("}", StringComparison.Ordinal))
                {
                    var innerJson = trimmed.Substring(1, trimmed.Length - 2);
                    if (ConditionalFormattingConverter.FromJsonRepresentation(innerJson) != null)
                    {
                        cause = "The JSON content is correct, but it has EXTRA outer '{' and '}' braces that must be removed. ConditionalFormatting must be stored as the inside of a JSON object (a fragment), not as a complete JSON object. " +
                                "FIX: remove the leading '{' and trailing '}' from the value. Example - WRONG: {\"r\":[...],\"t\":true,\"td\":\"...\"}  CORRECT: \"r\":[...],\"t\":true,\"td\":\"...\".";
                    }
                    else
                    {
                        cause = "The value starts with '{' and ends with '}', and after removing those outer braces it still does not parse. ConditionalFormatting must be stored as the inside of a JSON object (a fragment) without outer '{' and '}'. Expected format: \"r\":[...],\"t\":true,\"td\":\"...\".";
                    }
                }
                else
                {
                    cause = "The value is not a valid JSON object fragment. ConditionalFormatting must be stored as the inside of a JSON object (no outer braces). Expected format: \"r\":[...],\"t\":true,\"td\":\"...\".";
                }

                result.Add(new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = "INVALID_CONDITIONAL_FORMATTING",
                    Message = $"Could not parse ConditionalFormatting on {controlTypeName} (Screen: '{screenName}', Control: '{controlName}'). {cause} Value: '{TrimForReport(control.ConditionalFormatting, 200)}'.",
                    SourceType = control.GetType().FullName ?? string.Empty
                });
                return;
            }

            foreach (var rule in model.Rules)
            {
                // Collects the AND conditions of the rule and of each OR block into one list, so
                // every left and right value is checked the same way.
                var conditionItems = new List<ContitionBlockItemModel>(rule.AndBlockConditionItems);
                foreach (var orItem in rule.OrBlockItems)
                {
                    conditionItems.AddRange(orItem.AndBlockConditionItems);
                }

                foreach (var condition in conditionItems)
                {
                    ValidateConditionalFormattingValue(condition.LeftValue, "condition left value", controlTypeName, controlName, package, result, templateColumns, screenName);
                    ValidateConditionalFormattingValue(condition.RightValue, "condition right value", controlTypeName, controlName, package, result, templateColumns, screenName);
                }

                // Then-blocks without a data source are skipped. The others follow the same
                // template, element and column rules as plain bindings.
                foreach (var thenBlock in rule.ThenBlockItems)
                {
                    if (thenBlock.DataSourceName.IsNullOrEmpty())
                    {
                        continue;
                    }

                    // Inside templates, a bare name with no column and no row index may be a
                    // template column or a data element.
                    if (templateColumns != null && thenBlock.DataSourceColumnName.IsNullOrEmpty() && thenBlock.RowIndex < 0)
                    {
                        if (!templateColumns.Contains(thenBlock.DataSourceName) && package.Data.Elements[thenBlock.DataSourceName] == null)
                        {
                            result.Add(new CompilePackageReportMessage
                            {
                                Type = nameof(CompilePackageReportMessageType.Error),
                                Code = "BINDING_VALIDATION_FAILED",
                                Message = $"ConditionalFormatting then block on {controlTypeName} (Screen: '{screenName}', Control: '{controlName}') references unknown column or data source '{thenBlock.DataSourceName}'.",
                                SourceType = control.GetType().FullName ?? string.Empty
                            });
                        }
                        continue;
                    }

                    var element = package.Data.Elements[thenBlock.DataSourceName];
                    if (element == null)
                    {
                        result.Add(new CompilePackageReportMessage
                        {
                            Type = nameof(CompilePackageReportMessageType.Error),
                            Code = "BINDING_VALIDATION_FAILED",
                            Message = $"ConditionalFormatting then block on {controlTypeName} (Screen: '{screenName}', Control: '{controlName}') references non-existent data source '{thenBlock.DataSourceName}'.",
                            SourceType = control.GetType().FullName ?? string.Empty
                        });
                        continue;
                    }

                    // Columns are checked only against ListElementInfo with a column list,
                    // matching names case-sensitively.
                    if (thenBlock.DataSourceColumnName.IsNotNullOrEmpty() && element is ListElementInfo listElement && listElement.Columns != null)
                    {
                        if (!listElement.Columns.Any(c => string.Equals(c.Name, thenBlock.DataSourceColumnName, StringComparison.Ordinal)))
                        {
                            result.Add(new CompilePackageReportMessage
                            {
                                Type = nameof(CompilePackageReportMessageType.Error),
                                Code = "BINDING_VALIDATION_FAILED",
                                Message = $"ConditionalFormatting then block on {controlTypeName} (Screen: '{screenName}', Control: '{controlName}') references non-existent column '{thenBlock.DataSourceColumnName}' in data source '{thenBlock.DataSourceName}'.",
                                SourceType = control.GetType().FullName ?? string.Empty
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks one condition value: nothing without a data source; template column or element
        /// for bare names inside templates; otherwise the element must exist and, for lists with
        /// columns, so must the column.
        /// </summary>
        private static void ValidateConditionalFormattingValue(ConditionBlockValueDataModel value, string context, string controlTypeName, string controlName, PackageInfo package, List<CompilePackageReportMessage> result, HashSet<string> templateColumns, string screenName)
        {
            if (value == null || value.DataSourceName.IsNullOrEmpty())
            {
                return;
            }

            // A row index below zero means no index, which together with an empty column makes the
            // value a bare name.
            if (templateColumns != null && value.DataSourceColumnName.IsNullOrEmpty() && value.RowIndex < 0)
            {
                if (!templateColumns.Contains(value.DataSourceName) && package.Data.Elements[value.DataSourceName] == null)
                {
                    result.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "BINDING_VALIDATION_FAILED",
                        Message = $"ConditionalFormatting {context} on {controlTypeName} (Screen: '{screenName}', Control: '{controlName}') references unknown column or data source '{value.DataSourceName}'.",
                        SourceType = string.Empty
                    });
                }
                return;
            }

            var element = package.Data.Elements[value.DataSourceName];
            if (element == null)
            {
                result.Add(new CompilePackageReportMessage
                {
                    Type = nameof(CompilePackageReportMessageType.Error),
                    Code = "BINDING_VALIDATION_FAILED",
                    Message = $"ConditionalFormatting {context} on {controlTypeName} (Screen: '{screenName}', Control: '{controlName}') references non-existent data source '{value.DataSourceName}'.",
                    SourceType = string.Empty
                });
                return;
            }

            if (value.DataSourceColumnName.IsNotNullOrEmpty() && element is ListElementInfo listElement && listElement.Columns != null)
            {
                if (!listElement.Columns.Any(c => string.Equals(c.Name, value.DataSourceColumnName, StringComparison.Ordinal)))
                {
                    result.Add(new CompilePackageReportMessage
                    {
                        Type = nameof(CompilePackageReportMessageType.Error),
                        Code = "BINDING_VALIDATION_FAILED",
                        Message = $"ConditionalFormatting {context} on {controlTypeName} (Screen: '{screenName}', Control: '{controlName}') references non-existent column '{value.DataSourceColumnName}' in data source '{value.DataSourceName}'.",
                        SourceType = string.Empty
                    });
                }
            }
        }

        /// <summary>
        /// Resolves shared resource references on each screen of a UI package. Packages without
        /// screens or resources are left alone.
        /// </summary>
        private static void ResolveSharedResourceReferences(PackageInfo package)
        {
            if (package?.Type != PackageInfoTypes.UI || package.Screens == null || package.Resources == null)
            {
                return;
            }

            foreach (var screen in package.Screens)
            {
                // Runs per screen, and changes the loaded package before validation.
                PackageResourcesHelper.ResolveDummyResources(screen, package);
            }
        }

        /// <summary>
        /// Makes sure the package has a function script collection, then merges the bundled
        /// function file for every package and a second bundled file for UI packages only.
        /// </summary>
        private static void EnsureBuiltInFunctionScripts(PackageInfo package)
        {
            if (package == null)
            {
                return;
            }

            package.FunctionScripts ??= new FunctionScriptInfoCollection();

            TryUpsertBuiltInFunctions(package, "_5468696c6fpbfunctions.lua");
            // The second file is applied only to UI packages.
            if (package.Type == PackageInfoTypes.UI)
            {
                TryUpsertBuiltInFunctions(package, "_5468696c6rpbfunctions.lua");
            }
        }

        /// <summary>
        /// Reads a bundled script file from Scripting/Functions under the application's base
        /// directory and merges its functions by exact name: missing ones are added, ones with
        /// different executable text are replaced, identical ones are kept. A missing file is
        /// skipped.
        /// </summary>
        private static void TryUpsertBuiltInFunctions(PackageInfo package, string scriptFileName)
        {
            if (package == null || scriptFileName.IsNullOrWhiteSpace())
            {
                return;
            }

            // The path depends on the application's install folder, not on the package or the
            // working directory.
            var scriptPath = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "Scripting",
                "Functions",
                scriptFileName);

            if (!File.Exists(scriptPath))
            {
                return;
            }

            var rawScript = File.ReadAllText(scriptPath);
            // Exceptions from reading or parsing are not caught here, and go up to the caller's
            // catch.
            var parsedFunctions = FunctionScriptHelper.ParseGlobalFunctionFile(rawScript, false);
            foreach (var parsedFunction in parsedFunctions)
            {
                // Names match case-sensitively, so a package function that differs only in case
                // from a bundled one is kept, and the bundled one is added next to it.
                var existingFunction = package.FunctionScripts.FirstOrDefault(fs => string.Equals(fs.Name, parsedFunction.Name, StringComparison.Ordinal));
                if (existingFunction == null)
                {
                    package.FunctionScripts.Add(parsedFunction);
                }
                else if (!string.Equals(existingFunction.ExecutableScript, parsedFunction.ExecutableScript, StringComparison.Ordinal))
                {
                    package.FunctionScripts.Remove(existingFunction);
                    package.FunctionScripts.Add(parsedFunction);
                }
            }
        }

        /// <summary>
        /// Failure report with exit code 2 that copies every validation result, warnings as well as
        /// errors.
        /// </summary>
        private static CompilePackageReport CreateValidationFailureReport(string summary, CompilePackageCommandOptions options, ValidationResultCollection validationMessages)
        {
            var report = CreateBaseReport(success: false, exitCode: (int)CompilePackageExitCode.ValidationFailed, summary: summary, options: options);
            foreach (var item in validationMessages)
            {
                report.Messages.Add(ToReportMessage(item));
            }

            return report;
        }

        /// <summary>
        /// Failure report with exit code 3. It copies any validation messages, then adds one
        /// RUNTIME_FAILURE entry whose text includes the exception type and message. The stack
        /// trace is included only with --include-stack-trace.
        /// </summary>
        private static CompilePackageReport CreateRuntimeFailureReport(
            string summary,
            Exception exception,
            CompilePackageCommandOptions options,
            ValidationResultCollection validationMessages = null)
        {
            var report = CreateBaseReport(success: false, exitCode: (int)CompilePackageExitCode.RuntimeFailure, summary: summary, options: options);
            // Validation messages come first, then the runtime error.
            if (validationMessages != null)
            {
                foreach (var item in validationMessages)
                {
                    report.Messages.Add(ToReportMessage(item));
                }
            }

            // With no exception, the message is just the summary and SourceType is empty. Null
            // options mean no stack trace.
            report.Messages.Add(new CompilePackageReportMessage
            {
                Type = nameof(CompilePackageReportMessageType.Error),
                Code = "RUNTIME_FAILURE",
                Message = exception == null ? summary : $"{summary} ({exception.GetType().Name}: {exception.Message})",
                SourceType = exception?.GetType().FullName ?? string.Empty,
                StackTrace = options?.IncludeStackTrace == true ? BuildExceptionStackTrace(exception) : null
            });

            return report;
        }

        /// <summary>
        /// Invalid-arguments report with exit code 64. It holds the error message and the full
        /// usage text as an info message. With no options, the paths in it are empty.
        /// </summary>
        private static CompilePackageReport CreateInvalidArgumentsReport(string errorMessage, CompilePackageCommandOptions options = null)
        {
            var report = CreateBaseReport(
                success: false,
                exitCode: (int)CompilePackageExitCode.InvalidArguments,
                summary: "Invalid command-line arguments.",
                options: options);

            report.Messages.Add(new CompilePackageReportMessage
            {
                Type = nameof(CompilePackageReportMessageType.Error),
                Code = "INVALID_ARGUMENTS",
                Message = errorMessage,
                SourceType = string.Empty
            });

            report.Messages.Add(new CompilePackageReportMessage
            {
                Type = nameof(CompilePackageReportMessageType.Info),
                Code = "USAGE",
                Message = GetUsageText(),
                SourceType = string.Empty
            });

            return report;
        }

        /// <summary>
        /// Common report fields. Paths and the warnings-as-errors flag fall back to empty or false
        /// when options are null, and the timestamp is the current UTC time.
        /// </summary>
        private static CompilePackageReport CreateBaseReport(bool success, int exitCode, string summary, CompilePackageCommandOptions options)
        {
            return new CompilePackageReport
            {
                Success = success,
                ExitCode = exitCode,
                Summary = summary,
                InputPath = options?.InputPath ?? string.Empty,
                OutputPath = options?.OutputPath ?? string.Empty,
                WarningsAsErrors = options?.WarningsAsErrors ?? false,
                TimestampUtc = DateTimeOffset.UtcNow,
                Messages = new List<CompilePackageReportMessage>()
            };
        }

        /// <summary>
        /// SourceType is the type name of the message's source object, and empty when there is no
        /// source.
        /// </summary>
        private static CompilePackageReportMessage ToReportMessage(ValidationResult message)
        {
            return new CompilePackageReportMessage
            {
                Type = message.Type.ToString(),
                Code = message.Code ?? string.Empty,
                Message = message.Message ?? string.Empty,
                SourceType = message.Source?.GetType().FullName ?? string.Empty
            };
        }

        /// <summary>
        /// Joins the exception and each inner exception with "---" lines. The first header is
        /// "&lt;Type&gt;: &lt;message&gt;" and later ones "InnerException[n] &lt;Type&gt;:
        /// &lt;message&gt;", each followed by its stack trace when there is one. For example, one
        /// inner exception gives two segments.
        /// </summary>
        private static string BuildExceptionStackTrace(Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            var segments = new List<string>();
            var current = exception;
            var index = 0;

            // Follows InnerException until null, so every nested cause is included.
            while (current != null)
            {
                var header = index == 0
                    ? current.GetType().FullName + ": " + current.Message
                    : $"InnerException[{index}] {current.GetType().FullName}: {current.Message}";

                var stack = current.StackTrace;
                segments.Add(stack.IsNullOrEmpty() ? header : header + Environment.NewLine + stack);

                current = current.InnerException;
                index += 1;
            }

            return string.Join(Environment.NewLine + "---" + Environment.NewLine, segments);
        }

        /// <summary>
        /// Creates the parent directory of a file path. A bare file name has no directory part, and
        /// then nothing is created.
        /// </summary>
        private static void EnsureOutputDirectory(string outputPath)
        {
            var outputDirectory = Path.GetDirectoryName(outputPath);
            if (!string.IsNullOrWhiteSpace(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }
        }

        /// <summary>
        /// Writes the report as indented JSON to the given file. Without a path it goes to the
        /// console, on stdout for success and stderr for failure. A write failure is reported on
        /// stderr and not thrown.
        /// </summary>
        private static void WriteReport(string reportPath, CompilePackageReport report)
        {
            if (report == null)
            {
                return;
            }

            try
            {
                var json = JsonConvert.SerializeObject(report, Formatting.Indented);

                // A blank path means console output. This covers reports whose path was refused as
                // conflicting.
                if (reportPath.IsNullOrWhiteSpace())
                {
                    WriteToConsole(json, report.Success);
                }
                else
                {
                    EnsureOutputDirectory(reportPath);
                    File.WriteAllText(reportPath, json);
                }
            }
            catch (Exception ex)
            {
                WriteToStandardError($"Could not write errors report '{reportPath}': {ex.Message}");
            }
        }

        /// <summary>
        /// Chooses the stream from the success flag, so scripts can tell success from failure by
        /// which stream the JSON arrives on. Console errors are ignored.
        /// </summary>
        private static void WriteToConsole(string message, bool success)
        {
            try
            {
                if (success)
                {
                    Console.Out.WriteLine(message);
                }
                else
                {
                    Console.Error.WriteLine(message);
                }
            }
            catch
            {
                // Ignore console write issues.
            }
        }

        /// <summary>
        /// Stderr line. Write failures are ignored so reporting can never turn into a new failure.
        /// </summary>
        private static void WriteToStandardError(string message)
        {
            try
            {
                Console.Error.WriteLine(message);
            }
            catch
            {
                // Ignore console write issues.
            }
        }

        /// <summary>
        /// Progress goes to stdout, so with no errors path it is mixed with the success report on
        /// the same stream.
        /// </summary>
        private static void WriteProgress(string message)
        {
            try
            {
                Console.Out.WriteLine(message);
            }
            catch
            {
                // Ignore console write issues.
            }
        }

        /// <summary>
        /// Printed after argument errors and included in invalid-arguments reports.
        /// </summary>
        private static string GetUsageText()
        {
            return "--compile-package --in <path-to-Obdenix.pbmx> --out <path-to-output.pbmx> [--errors <path-to-errors.json>] [--warnings-as-errors] [--promote-warnings <CATEGORY[,CATEGORY]>] [--include-stack-trace] [--overwrite]";
        }

        /// <summary>
        /// Set only inside EnsureBlocksRegisteredForPreflight, under the lock, and it stays true
        /// for the rest of the process.
        /// </summary>
        private static bool _blocksRegistered;
        private static readonly object _blocksRegistrationLock = new object();

        /// <summary>
        /// Values returned by Run as the process exit code and written into reports.
        /// </summary>
        private enum CompilePackageExitCode
        {
            Success = 0,
            ValidationFailed = 2,
            RuntimeFailure = 3,
            InvalidArguments = 64
        }

        /// <summary>
        /// Immutable parsed options. Paths are already full paths by the time this is built.
        /// </summary>
        private sealed class CompilePackageCommandOptions
        {
            public CompilePackageCommandOptions(string inputPath, string outputPath, string errorsPath, bool warningsAsErrors, bool includeStackTrace, bool overwrite, IReadOnlyList<string> promoteWarnings)
            {
                InputPath = inputPath;
                OutputPath = outputPath;
                ErrorsPath = errorsPath;
                WarningsAsErrors = warningsAsErrors;
                IncludeStackTrace = includeStackTrace;
                Overwrite = overwrite;
                // Null becomes an empty array, so callers can call Contains without a null check.
                PromoteWarnings = promoteWarnings ?? Array.Empty<string>();
            }

            public string InputPath { get; }
            public string OutputPath { get; }
            public string ErrorsPath { get; }
            public bool WarningsAsErrors { get; }
            public bool IncludeStackTrace { get; }
            public bool Overwrite { get; }
            public IReadOnlyList<string> PromoteWarnings { get; }
        }

        /// <summary>
        /// The JSON report shape written by WriteReport and SerializeErrors. Strings default to
        /// empty and Messages to an empty list.
        /// </summary>
        private sealed class CompilePackageReport
        {
            public bool Success { get; set; }

            public int ExitCode { get; set; }

            public bool WarningsAsErrors { get; set; }

            public DateTimeOffset TimestampUtc { get; set; }

            public string Summary { get; set; } = string.Empty;

            public string InputPath { get; set; } = string.Empty;

            public string OutputPath { get; set; } = string.Empty;

            public List<CompilePackageReportMessage> Messages { get; set; } = new List<CompilePackageReportMessage>();
        }

        /// <summary>
        /// One report entry. Type holds a message-type name such as "Error", "Warning" or "Info",
        /// and Code is a fixed code string.
        /// </summary>
        private sealed class CompilePackageReportMessage
        {
            public string Type { get; set; } = string.Empty;

            public string Code { get; set; } = string.Empty;

            /// <summary>
            /// Category, Script and StackTrace are left out of the JSON when null, so only messages
            /// that set them show those fields.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Category { get; set; }

            public string Message { get; set; } = string.Empty;

            public string SourceType { get; set; } = string.Empty;

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Script { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string StackTrace { get; set; }
        }
    }
}
