/*
 * Small contracts: a provider of outline geometry, the read-only results of the HSV, hue and
 * variable-rename dialogs, and INamedItem, which Input implements through its Name property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Obdenix.BuildingBlocks
{
    public interface IGeometryInfo
    {
        OutlineGeometryInfo GetOutlineGeometryInfo();
    }


    public interface IHSVValueDialog
    {
        double NewSaturation { get; }


        double NewValue { get; }
    }


    public interface IHueValueDialog
    {
        uint NewHue { get; }
    }


    public interface INamedItem
    {
        string Name { get; }
    }


    public interface IVariableRenameDialog
    {
        string NewName { get; }
    }
}
