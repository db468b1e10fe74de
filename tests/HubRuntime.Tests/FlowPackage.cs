using System.IO.Compression;
using System.Xml.Linq;

namespace HubRuntime.Tests;

/// <summary>
/// Builds a flow project package as the Designer uploads it to the hub: a manifest, the project
/// with one flow (a function trigger and one function step) and the project's function scripts.
/// </summary>
internal static class FlowPackage
{
    public const string FlowId = "3f2b6c1e-8d4a-4f7e-9c2b-5a1d7e6f8b90";

    /// <summary>A second flow, whose one step writes the CSV list Readings to its HUB output list.</summary>
    public const string OutputFlowId = "7c41d0aa-52e3-4b8f-a6d1-0e9b3c2f4a17";

    private static readonly XNamespace ManifestNs = "http://schemas.wellano-software.com/pbmx/2015/manifest";
    private static readonly XNamespace ProjectNs = "http://schemas.wellano-software.com/pbmx/2015";

    public static byte[] Build(string applicationId)
    {
        var project = new XElement(ProjectNs + "Obdenix",
            new XElement(ProjectNs + "Data", ReadingsList()),
            new XElement(ProjectNs + "Flows",
                new XElement(ProjectNs + "Flow", new XAttribute("ID", FlowId), new XAttribute("Name", "Work flow"),
                    new XElement(ProjectNs + "Triggers", new XElement(ProjectNs + "Function", new XAttribute("Name", "notify"))),
                    new XElement(ProjectNs + "Steps", new XElement(ProjectNs + "RunFunction", new XAttribute("Name", "work")))),
                new XElement(ProjectNs + "Flow", new XAttribute("ID", OutputFlowId), new XAttribute("Name", "Output flow"),
                    new XElement(ProjectNs + "Triggers"),
                    new XElement(ProjectNs + "Steps", new XElement(ProjectNs + "OutputToList", new XAttribute("Name", "Readings"), new XAttribute("Action", "Override"))))));

        const string functions = """
            [
              { "Name": "work", "Script": "Log('work done')\nreturn true" },
              { "Name": "notify", "CheckFlowTriggersInRuntime": true, "Script": "return count",
                "Parameters": [ { "ParameterName": "count", "ParameterType": "Number" } ] }
            ]
            """;

        return Build(applicationId, project, functions);
    }

    /// <summary>The element of the project file (Obdenix.xml) with this name.</summary>
    public static XElement Element(string name, params object[] content) => new(ProjectNs + name, content);

    /// <summary>
    /// A package of the project, its function scripts, the CSV list Readings' file and the given files.
    /// </summary>
    public static byte[] Build(string applicationId, XElement project, string functions, params (string Name, byte[] Content)[] files)
    {
        var manifest = new XElement(ManifestNs + "Manifest",
            new XElement(ManifestNs + "ID", applicationId),
            new XElement(ManifestNs + "Title", "Test flows"));

        using var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            Write(archive, "Manifest.xml", manifest.ToString());
            Write(archive, "Obdenix.xml", project.ToString());
            Write(archive, "Connections.pbcx", "{}");
            Write(archive, "Resources/ScriptFunctionCollection.json", functions);
            Write(archive, "Resources/readings.csv", "Sensor;Value\nT1;21.5\nT2;19\n");
            foreach (var file in files)
            {
                using var entry = archive.CreateEntry(file.Name).Open();
                entry.Write(file.Content);
            }
        }
        return stream.ToArray();
    }

    /// <summary>The CSV list Readings, a file of the package in the Designer's inline form.</summary>
    public static XElement ReadingsList(string name = "Readings", string file = "readings.csv") =>
        Element("CsvList", new XAttribute("Name", name), new XAttribute("FileSource", "File"), new XAttribute("Source", "ts-pbmxdata://Resources/" + file),
            Element("Columns",
                Element("Column", new XAttribute("Name", "Sensor"), new XAttribute("ElementName", "Sensor"), new XAttribute("DataType", "String")),
                Element("Column", new XAttribute("Name", "Value"), new XAttribute("ElementName", "Value"), new XAttribute("DataType", "Number"))),
            Element("Delimiter", ";"), Element("FirstRowContainsColumns", "True"));

    private static void Write(ZipArchive archive, string name, string content)
    {
        using var writer = new StreamWriter(archive.CreateEntry(name).Open());
        writer.Write(content);
    }
}
