using Newtonsoft.Json.Linq;
using Obdenix.Designer.Core.CommandLine;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// The command-line compile App starts for --compile-package (CompilePackageCommandRunner.Run): the
/// checks it makes before it opens a package, each ending with exit code 64 and the --errors report.
/// Opening and compiling the package itself loads WPF types, which this machine lacks.
/// </summary>
public class CompileCommandTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory("designer-compile-").FullName;

    private (int ExitCode, JObject Report) Run(params string[] args)
    {
        var report = Path.Combine(_folder, "report.json");
        var exitCode = CompilePackageCommandRunner.Run([.. args, "--errors", report, "--headless"]);
        return (exitCode, JObject.Parse(File.ReadAllText(report)));
    }

    private static string ErrorOf(JObject report) =>
        (string)report["Messages"]!.Single(m => (string)m["Code"] == "INVALID_ARGUMENTS")["Message"];

    [Fact]
    public void Compile_without_an_input_package_is_refused_with_usage()
    {
        var (exitCode, report) = Run("--compile-package", "--out", Path.Combine(_folder, "out.pbmx"));

        Assert.Equal(64, exitCode);
        Assert.False((bool)report["Success"]);
        Assert.StartsWith("Missing required argument '--in", ErrorOf(report));
        Assert.Contains(report["Messages"]!, m => (string)m["Code"] == "USAGE");
    }

    [Fact]
    public void Compile_of_a_package_that_does_not_exist_writes_no_output()
    {
        var input = Path.Combine(_folder, "missing.pbmx");
        var output = Path.Combine(_folder, "out.pbmx");

        var (exitCode, report) = Run("--compile-package", "--in", input, "--out", output);

        Assert.Equal(64, exitCode);
        Assert.Equal($"Input package file does not exist: '{input}'.", ErrorOf(report));
        Assert.False(File.Exists(output));
    }

    [Fact]
    public void Compile_keeps_an_existing_output_unless_overwrite_is_given()
    {
        var input = Path.Combine(_folder, "in.pbmx");
        var output = Path.Combine(_folder, "out.pbmx");
        File.WriteAllText(input, "package");
        File.WriteAllText(output, "earlier build");

        var (exitCode, report) = Run("--compile-package", "--in", input, "--out", output);

        Assert.Equal(64, exitCode);
        Assert.Contains("Use '--overwrite' to replace it.", ErrorOf(report));
        Assert.Equal("earlier build", File.ReadAllText(output));
    }

    [Fact]
    public void In_process_compile_onto_its_own_input_keeps_the_package()
    {
        var input = Path.Combine(_folder, "in.pbmx");
        File.WriteAllText(input, "package");

        Assert.False(CompilePackageCommandRunner.TryCompilePackageInProcess(input, input, out _));
        Assert.Equal("package", File.ReadAllText(input));
    }
}
