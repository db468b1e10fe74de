/*
 * Print object handed to scripts. PrinterName returns a fixed string, the name passed to the
 * constructor goes only to the base class, Landscape and DocumentXml simply hold what scripts
 * assign, and the load, update and print methods have empty bodies.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;


internal class PrintObjectUserData : ComplexElementUserData<string>
{
    public PrintObjectUserData(string printerName) : base(printerName)
    {
    }

    [MoonSharpVisible(true)]
    public string PrinterName { get => "Printer1"; }

    [MoonSharpVisible(true)]
    public bool Landscape { get; set; }

    [MoonSharpVisible(true)]
    public string DocumentXml { get; set; }

    [MoonSharpVisible(true)]
    public void LoadDocumentXmlFromResource(string resourceName)
    {
    }

    [MoonSharpVisible(true)]
    public void Update(MoonSharp.Interpreter.Table data)
    {
    }

    [MoonSharpVisible(true)]
    public void Print()
    {
    }
}
