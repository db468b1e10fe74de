using System.Text.Json;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Fills an associated parts-list ListElement from the StepViewer's
/// cached STL resource.
/// </summary>
internal static class StepViewerPartsListHelper
{
  /// <summary>
  /// Re-extracts the parts list from the cached STL and writes it to the
  /// bound ListElement. Returns false if any precondition is missing
  /// (cache not present, binding unresolvable, target ListElement not
  /// found); callers should treat that as "nothing to do this round".
  /// </summary>
  public static bool TryFill(StepViewerInfo model)
  {
    if (model?.Resource == null)
      return false;

    var binding = DesignerBinding.Parse(model.Source);
    if (binding == null)
      return false;

    // The package from the current object context takes precedence over the project's package.
    var list = (ObjectContext.Get<PackageInfo>() ?? ObdenixProject.Package)?.Data.Elements[binding.ElementName]
      as ListElementInfo;
    if (list == null)
      return false;

    var cachePath = StepMeshCacheHelper.GetFilePath(ObdenixProject.TempPackageFolderPath, model.Resource.ID);
    if (!StepMeshCacheHelper.TryRead(cachePath, expectedSourceHash: null, out var bytes) ||
        !StepMeshCacheHelper.TryReadParts(bytes, out var parts))
      return false;

    // One row per part; Visible always starts true and Active false, and a column with an empty
    // name is simply left out of the row.
    var rows = new ObjectElementInfoCollection();
    foreach (var part in parts)
    {
      var row = new ObjectElementInfo();
      AddText(row, model.ColumnNameName, part.Name);
      AddText(row, model.ColumnNameGroup, part.Group);
      AddFlag(row, model.ColumnNameVisible, true);
      AddFlag(row, model.ColumnNameActive, false);
      rows.Add(row);
    }

    // The whole list is replaced, not merged, so earlier row edits are lost on each fill.
    list.Value = rows;
    return true;
  }

  private static void AddText(ObjectElementInfo row, string? columnName, string value)
  {
    if (!columnName.IsNullOrEmpty())
      row.AddOrUpdate(new ObdenixStringElementInfo(columnName, value));
  }

  private static void AddFlag(ObjectElementInfo row, string? columnName, bool value)
  {
    if (!columnName.IsNullOrEmpty())
      row.AddOrUpdate(new ObdenixBooleanElementInfo(columnName, value));
  }
}
