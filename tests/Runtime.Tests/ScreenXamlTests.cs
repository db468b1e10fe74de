using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Xml.Linq;
using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// A screen as the Designer saves it (ScreenInfo, SfChartInfo) on its way to ScreenView's
/// XamlReader.Parse: the view text that Screen.FromXml keeps, rewritten by XamlTextPreprocessor.
/// </summary>
public class ScreenXamlTests
{
    private const string DesignerScreen = """
        <Screen Title="Start" Duration="00:00:10" ScreenReloadState="OnScreenOpening" Transition="FadeOver">
          <View>
            <controls:ObdenixGrid xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml" xmlns:controls="using:Obdenix.Runtime.Controls" BackgroundImageStretch="Uniform" Background="#ffffff" GradientBackground="">
              <controls:ObdenixGrid.Resources>
                <Style x:Key="default" TargetType="TextBlock"><Setter Property="FontSize" Value="14" /></Style>
              </controls:ObdenixGrid.Resources>
              <controls:ObdenixTextBlock x:Name="Greeting" Text="Hello" />
              <controls:ObdenixChart />
              <controls:ObdenixSignalBlock />
              <controls:ObdenixShadowFrame>
                <Grid xmlns:SfChart="using:Syncfusion.UI.Xaml.Charts">
                  <SfChart:CategoryAxis />
                </Grid>
              </controls:ObdenixShadowFrame>
            </controls:ObdenixGrid>
          </View>
        </Screen>
        """;

    [Fact]
    public void Designer_screen_names_types_that_stand_in_the_assemblies_it_maps()
    {
        // Screen.FromXml keeps the View element's inner XML as the screen's view.
        var view = string.Concat(XElement.Parse(DesignerScreen).Element("View")!.Nodes().Select(n => n.ToString()));

        var xaml = new XamlTextPreprocessor("package", XamlTextPreprocessorConfiguration.Default).Execute(view);

        Assert.DoesNotContain("using:", xaml);
        var root = XElement.Parse(xaml);
        Assert.Equal(XamlTextPreprocessor.RuntimeControlsXmlNamespace, root.Name.NamespaceName);
        // Each element outside WPF's own namespaces names a type of its mapped assembly (a property
        // element by the type before its dot), as WPF's parser resolves it: the runtime's controls
        // through the namespaces its XmlnsDefinition attributes join.
        var runtimeControls = XmlnsDefinitionsOf("Obdenix.Runtime", XamlTextPreprocessor.RuntimeControlsXmlNamespace)
            .SelectMany(ns => TypesOf("Obdenix.Runtime", ns)).ToHashSet();
        var named = root.DescendantsAndSelf().Where(e => e.Name.NamespaceName != "http://schemas.microsoft.com/winfx/2006/xaml/presentation").ToList();
        Assert.Equal(7, named.Count);
        foreach (var element in named)
        {
            var type = element.Name.LocalName.Split('.')[0];
            if (element.Name.NamespaceName == XamlTextPreprocessor.RuntimeControlsXmlNamespace)
            {
                Assert.Contains(type, runtimeControls);
                continue;
            }
            var mapping = element.Name.NamespaceName["clr-namespace:".Length..].Split(";assembly=");
            Assert.Contains(type, TypesOf(mapping[1], mapping[0]));
        }
    }

    [Fact]
    public void Namespace_of_no_known_assembly_stays_as_written()
    {
        const string xaml = """<Grid xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" xmlns:old="using:ObdeNix.Runtime.Controls" />""";

        Assert.Equal(xaml, new XamlTextPreprocessor("package", XamlTextPreprocessorConfiguration.Default).Execute(xaml));
    }

    /// <summary>The CLR namespaces that an assembly's XmlnsDefinition attributes put under one XML namespace, read from its metadata.</summary>
    private static List<string> XmlnsDefinitionsOf(string assembly, string xmlNamespace)
    {
        using var pe = new PEReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, assembly + ".dll")));
        var metadata = pe.GetMetadataReader();
        var namespaces = new List<string>();
        foreach (var handle in metadata.GetAssemblyDefinition().GetCustomAttributes())
        {
            var attribute = metadata.GetCustomAttribute(handle);
            if (attribute.Constructor.Kind != HandleKind.MemberReference
                || metadata.GetString(metadata.GetTypeReference((TypeReferenceHandle)metadata.GetMemberReference((MemberReferenceHandle)attribute.Constructor).Parent).Name) != "XmlnsDefinitionAttribute")
                continue;
            var blob = metadata.GetBlobReader(attribute.Value);
            blob.ReadUInt16();
            if (blob.ReadSerializedString() == xmlNamespace)
                namespaces.Add(blob.ReadSerializedString());
        }
        return namespaces;
    }

    /// <summary>The type names declared in one namespace of an assembly beside the tests, read from its metadata.</summary>
    private static HashSet<string> TypesOf(string assembly, string ns)
    {
        using var pe = new PEReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, assembly + ".dll")));
        var metadata = pe.GetMetadataReader();
        return metadata.TypeDefinitions.Select(metadata.GetTypeDefinition)
            .Where(t => metadata.GetString(t.Namespace) == ns)
            .Select(t => metadata.GetString(t.Name))
            .ToHashSet();
    }
}
