using System.Collections.Immutable;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Xml.Linq;
using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// A screen as the Designer saves it (ScreenInfo, SfChartInfo, SignalBlockInfo, LiveTileBoxInfo,
/// RichTextInfo) on its way to ScreenView's XamlReader.Parse: the view text that Screen.FromXml
/// keeps, rewritten by XamlTextPreprocessor.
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
              <controls:ObdenixShadowFrame Name="Chart1" ID="1ef16c31676149c3923b56256a0e4e47" Width="700" Height="500" Margin="10,10,0,0" VerticalAlignment="Top" HorizontalAlignment="Left" Background="#FFFFFFFF">
                <Grid xmlns:SfChart="using:Syncfusion.UI.Xaml.Charts">
                  <controls:ObdenixChart Margin="10,0,10,0" AreaBorderThickness="0" Foreground="#FF000000" FontSize="12">
                    <SfChart:SfChart.Resources />
                    <SfChart:SfChart.PrimaryAxis>
                      <SfChart:CategoryAxis LabelsPosition="Outside" LabelsIntersectAction="Hide" OpposedPosition="False">
                        <SfChart:CategoryAxis.MajorGridLineStyle><Style TargetType="Line"><Setter Property="StrokeThickness" Value="0" /></Style></SfChart:CategoryAxis.MajorGridLineStyle>
                        <SfChart:CategoryAxis.LabelTemplate><DataTemplate><Grid Margin="0,0,0,0"><TextBlock Text="{Binding LabelContent}" /></Grid></DataTemplate></SfChart:CategoryAxis.LabelTemplate>
                      </SfChart:CategoryAxis>
                    </SfChart:SfChart.PrimaryAxis>
                    <SfChart:SfChart.SecondaryAxis>
                      <controls:ObdenixNumericalAxis LabelsPosition="Outside" LabelsIntersectAction="Hide" OpposedPosition="False">
                        <controls:ObdenixNumericalAxis.MajorGridLineStyle><Style TargetType="Line"><Setter Property="StrokeThickness" Value="1" /></Style></controls:ObdenixNumericalAxis.MajorGridLineStyle>
                        <controls:ObdenixNumericalAxis.LabelTemplate><DataTemplate><Grid Margin="0,0,0,0"><TextBlock Text="{Binding LabelContent}" /></Grid></DataTemplate></controls:ObdenixNumericalAxis.LabelTemplate>
                      </controls:ObdenixNumericalAxis>
                    </SfChart:SfChart.SecondaryAxis>
                    <controls:ObdenixThresholdBarSeries ItemsSource="{Binding Sales}" XBindingPath="Month" Foreground="#FF000000" FontSize="12" LegendIcon="Circle" Palette="Custom" IsGradient="True" IsTransposed="True" YBindingPath="Amount" Source="Sales" ThresholdValues="LE:50:#FFFF0000:0:#FFFF0000:3" CornerRadius="15" RoundedCornersPosition="Right" />
                    <controls:ObdenixThresholdColumnSeries ItemsSource="{Binding Sales}" XBindingPath="Month" Foreground="#FF000000" FontSize="12" LegendIcon="Circle" Palette="Custom" IsGradient="True" IsTransposed="False" YBindingPath="Amount" Source="Sales" ThresholdValues="LE:50:#FFFF0000:1:#FFFF0000:3" CornerRadius="5" RoundedCornersPosition="Top" />
                  </controls:ObdenixChart>
                </Grid>
              </controls:ObdenixShadowFrame>
              <controls:ObdenixSignalBlock Name="Signals1" ID="8c6c97dddb944205a727af3f3f2509aa" Width="210" Height="450" Margin="10,10,0,0" PaddingTop="5" PaddingLeft="5" VerticalAlignment="Top" HorizontalAlignment="Left" Title="Line 1" Subtitle="Oven" ShadowDepth="2" Value="{Binding Temperature}" Signals="#FFFF2B00$On$N;LT;0;On~N;LT;-10;Blink|#FFFFA500$Off$N;EQ;0;On|#FF0FB200$Off$N;GT;0;On~N;GT;10;Blink" BlockBackground="#FF000000" BlockBorderThickness="5" BlockBorderCornerRadius="5" MinimumElementSpacing="15" SignalBackground="#FF333333" SignalBorderThickness="0" SignalBorderPadding="5" />
              <controls:ObdenixLiveTileBox controls:ObdenixXaml.NameSearch="All" Name="Tiles1" ID="53e45eca6e2641c4ac29207161be564a" Width="400" Height="400" Margin="10,10,0,0" VerticalAlignment="Top" HorizontalAlignment="Left" Background="AliceBlue" Duration="3000"><Grid /></controls:ObdenixLiveTileBox>
              <controls:ObdenixRichText Name="Text1" ID="1b67095f780c4bcc87c878d83014ec8e" Width="500" Height="400" Margin="10,10,0,0" VerticalAlignment="Top" HorizontalAlignment="Left" RichText="e1xydGYxXGFuc2kgSGVsbG99" Filename="" />
            </controls:ObdenixGrid>
          </View>
        </Screen>
        """;

    // WPF's own members (FrameworkElement, Control) that the Designer writes on these elements: WPF's
    // assemblies do not stand beside the tests, so these are the ones not read from metadata.
    private static readonly HashSet<string> WpfMembers = ["Name", "Width", "Height", "Margin", "VerticalAlignment", "HorizontalAlignment", "Background", "Foreground", "FontSize"];

    // WPF's own types that take the screen's child elements (Grid: Children, ContentControl: Content,
    // Style: Setters, DataTemplate: VisualTree), as elements or as the base types of the runtime's controls.
    private static readonly HashSet<string> WpfContainers = ["Grid", "ContentControl", "Style", "DataTemplate"];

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
        // through the namespaces its XmlnsDefinition attributes join. Each attribute of an object
        // element names a member of its type or a base type (an attached one: of its owner type).
        var named = root.DescendantsAndSelf().Where(e => e.Name.NamespaceName != "http://schemas.microsoft.com/winfx/2006/xaml/presentation").ToList();
        Assert.Equal(19, named.Count);
        foreach (var element in named)
        {
            var type = TypeOf(element.Name.Namespace, element.Name.LocalName.Split('.')[0]);
            Assert.True(type is not null, element.Name.LocalName);
            if (element.Name.LocalName.Contains('.'))
                continue;
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName != "http://schemas.microsoft.com/winfx/2006/xaml"))
            {
                var member = attribute.Name.LocalName.Split('.');
                var declared = member.Length == 1
                    ? Declares(type.Value, member[0]) || WpfMembers.Contains(member[0])
                    : TypeOf(attribute.Name.Namespace, member[0]) is { } owner && Declares(owner, member[1]);
                Assert.True(declared, $"{element.Name.LocalName} {attribute.Name.LocalName}");
            }
        }
        // Each child element that is not a property element goes somewhere: its parent's type (through its
        // base types) names a content property, is a collection, or is one of WPF's own that take children.
        foreach (var child in root.Descendants().Where(e => !e.Name.LocalName.Contains('.') && !e.Parent!.Name.LocalName.Contains('.')))
        {
            var parent = child.Parent!;
            var takes = TypeOf(parent.Name.Namespace, parent.Name.LocalName) is { } type ? TakesChildren(type) : WpfContainers.Contains(parent.Name.LocalName);
            Assert.True(takes, $"{parent.Name.LocalName} {child.Name.LocalName}");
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
        var metadata = Metadata(assembly)!;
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

    /// <summary>The assembly and CLR namespace in which WPF's parser finds a type named under an XML
    /// namespace: the runtime's controls through its XmlnsDefinition attributes, others by their clr-namespace mapping.</summary>
    private static (string Assembly, string Namespace, string Name)? TypeOf(XNamespace xmlNamespace, string name)
    {
        var mapping = xmlNamespace.NamespaceName.Replace("clr-namespace:", "").Split(";assembly=");
        var candidates = xmlNamespace.NamespaceName == XamlTextPreprocessor.RuntimeControlsXmlNamespace
            ? XmlnsDefinitionsOf("Obdenix.Runtime", xmlNamespace.NamespaceName).Select(ns => ("Obdenix.Runtime", ns))
            : mapping.Length == 2 ? [(mapping[1], mapping[0])] : [];
        foreach (var (assembly, ns) in candidates)
        {
            if (Metadata(assembly) is { } metadata && FindType(metadata, ns, name) is not null)
                return (assembly, ns, name);
        }
        return null;
    }

    /// <summary>Whether a type or one of its base types declares a property, an event or a dependency
    /// property field of the name, walked through the assemblies beside the tests (a generic base by its definition).</summary>
    private static bool Declares((string Assembly, string Namespace, string Name) type, string member) =>
        InTypeOrBase(type, (m, t) => t.GetProperties().Any(h => m.GetString(m.GetPropertyDefinition(h).Name) == member)
            || t.GetEvents().Any(h => m.GetString(m.GetEventDefinition(h).Name) == member)
            || t.GetFields().Any(h => m.GetString(m.GetFieldDefinition(h).Name) == member + "Property"));

    /// <summary>Whether a type takes child elements: it or a base type names a content property or
    /// implements IList or IAddChild, or it derives one of WPF's own that take children.</summary>
    private static bool TakesChildren((string Assembly, string Namespace, string Name) type) =>
        InTypeOrBase(type, (m, t) => t.GetCustomAttributes().Select(h => m.GetCustomAttribute(h).Constructor).Any(c => c.Kind == HandleKind.MemberReference
                && m.GetString(m.GetTypeReference((TypeReferenceHandle)m.GetMemberReference((MemberReferenceHandle)c).Parent).Name) == "ContentPropertyAttribute")
            || t.GetInterfaceImplementations().Select(h => m.GetInterfaceImplementation(h).Interface).Any(i => i.Kind == HandleKind.TypeReference
                && m.GetString(m.GetTypeReference((TypeReferenceHandle)i).Name) is "IList" or "IAddChild")
            || t.BaseType.Kind == HandleKind.TypeReference && WpfContainers.Contains(m.GetString(m.GetTypeReference((TypeReferenceHandle)t.BaseType).Name)));

    /// <summary>Whether a test holds for a type or one of its base types, walked through the assemblies beside the tests.</summary>
    private static bool InTypeOrBase((string Assembly, string Namespace, string Name) type, Func<MetadataReader, TypeDefinition, bool> test)
    {
        var metadata = Metadata(type.Assembly);
        var definition = metadata is null ? null : FindType(metadata, type.Namespace, type.Name);
        while (metadata is { } m && definition is { } t)
        {
            if (test(m, t))
                return true;
            var baseType = t.BaseType;
            if (baseType.Kind == HandleKind.TypeSpecification)
            {
                var signature = m.GetBlobReader(m.GetTypeSpecification((TypeSpecificationHandle)baseType).Signature);
                signature.ReadSignatureTypeCode(); // GenericTypeInstance
                signature.ReadSignatureTypeCode(); // its class
                baseType = signature.ReadTypeHandle();
            }
            if (baseType.Kind == HandleKind.TypeDefinition)
            {
                definition = m.GetTypeDefinition((TypeDefinitionHandle)baseType);
                continue;
            }
            if (baseType.Kind != HandleKind.TypeReference)
                return false;
            var reference = m.GetTypeReference((TypeReferenceHandle)baseType);
            if (reference.ResolutionScope.Kind != HandleKind.AssemblyReference)
                return false;
            metadata = Metadata(m.GetString(m.GetAssemblyReference((AssemblyReferenceHandle)reference.ResolutionScope).Name));
            definition = metadata is null ? null : FindType(metadata, m.GetString(reference.Namespace), m.GetString(reference.Name));
        }
        return false;
    }

    private static TypeDefinition? FindType(MetadataReader metadata, string ns, string name) =>
        metadata.TypeDefinitions.Select(metadata.GetTypeDefinition)
            .Where(t => metadata.GetString(t.Namespace) == ns && metadata.GetString(t.Name) == name)
            .Select(t => (TypeDefinition?)t)
            .FirstOrDefault();

    private static readonly Dictionary<string, PEReader?> Assemblies = [];

    /// <summary>The metadata of an assembly beside the tests; null for one that is not there (WPF's, the framework's).</summary>
    private static MetadataReader? Metadata(string assembly)
    {
        if (!Assemblies.TryGetValue(assembly, out var pe))
        {
            var path = Path.Combine(AppContext.BaseDirectory, assembly + ".dll");
            Assemblies[assembly] = pe = File.Exists(path) ? new PEReader(File.ReadAllBytes(path).ToImmutableArray()) : null;
        }
        return pe?.GetMetadataReader();
    }
}
