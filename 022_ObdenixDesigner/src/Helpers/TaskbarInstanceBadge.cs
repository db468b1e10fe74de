using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Dev-branch builds get a small colored dot on the Windows taskbar icon so
/// you can tell instances apart at a glance when several dev branches run in
/// parallel. Master builds are unmarked — that's the convention for "main".
///
/// The dot color is a deterministic hash of the branch name, so the same branch
/// always lands on the same hue, keeping instances of one branch
/// recognizable as "the same branch".
/// </summary>
internal sealed class TaskbarInstanceBadge : IDisposable
{
  private const string ReleaseBranch = "master";

  // Ten saturated, well-separated hues.
  private static readonly Color[] Palette = new[]
  {
    Color.FromRgb(0x1E, 0x88, 0xE5), // blue
    Color.FromRgb(0x3F, 0x51, 0xB5), // indigo
    Color.FromRgb(0x5E, 0x35, 0xB1), // deep purple
    Color.FromRgb(0x8E, 0x24, 0xAA), // purple
    Color.FromRgb(0x7E, 0x57, 0xC2), // violet
    Color.FromRgb(0x00, 0x89, 0x7B), // teal
    Color.FromRgb(0x00, 0xAC, 0xC1), // cyan
    Color.FromRgb(0x54, 0x6E, 0x7A), // blue-grey
    Color.FromRgb(0x46, 0x82, 0xB4), // steel blue
    Color.FromRgb(0x45, 0x5A, 0x64), // slate
  };

  /// <summary>
  /// Shared across all windows and never cleared; with ten colours and two border states it holds
  /// at most twenty bitmaps.
  /// </summary>
  private static readonly Dictionary<(Color color, bool withBorder), ImageSource> _dotCache = new();

  private readonly Window _window;

  private TaskbarInstanceBadge(Window window)
  {
    _window = window;
  }

  public static TaskbarInstanceBadge Attach(Window window)
  {
    var badge = new TaskbarInstanceBadge(window);
    badge.Apply();
    return badge;
  }

  private void Apply()
  {
    try
    {
      var branch = Core.Versioning.CurrentVersion.BranchName;
      // Empty branch names and the release branch, in any letter case, get no badge at all.
      if (string.IsNullOrWhiteSpace(branch) ||
          branch.Equals(ReleaseBranch, StringComparison.OrdinalIgnoreCase))
        return;

      var color = Palette[ColorIndexForBranch(branch)];

      // Reuses an existing TaskbarItemInfo so other settings on it are kept.
      _window.TaskbarItemInfo ??= new TaskbarItemInfo();
      // No border on the taskbar: at 16 px the border would dominate, and
      // the small version is what humans actually look at here.
      _window.TaskbarItemInfo.Overlay = GetDot(color, withBorder: false);
      // The branch name becomes the taskbar tooltip description.
      _window.TaskbarItemInfo.Description = branch;
    }
    catch
    {
      // Badge is cosmetic; never let it ruin startup.
    }
  }

  // FNV-1a hash of the lower-cased branch name, mapped onto the palette.
  private static int ColorIndexForBranch(string branch)
  {
    unchecked
    {
      const uint FnvOffset = 2166136261;
      const uint FnvPrime = 16777619;
      uint hash = FnvOffset;
      // Lower-casing first makes "Feature/X" and "feature/x" share a colour; the hash wraps around
      // in the unchecked block.
      foreach (var ch in branch.ToLowerInvariant())
        hash = (hash ^ ch) * FnvPrime;
      // The modulo yields an index from 0 to 9 for the ten-entry palette.
      return (int)(hash % (uint)Palette.Length);
    }
  }

  private static ImageSource GetDot(Color color, bool withBorder)
  {
    var key = (color, withBorder);
    if (_dotCache.TryGetValue(key, out var cached))
      return cached;

    // Drawn at 2x then downscaled by WPF with high-quality interpolation -
    // the taskbar asks for 16 px (24 px on high-DPI displays), and the
    // oversample keeps the dot round rather than pixel-stair-stepped.
    var size = 32;
    // The dot is 16 px wide (radius 8) in a 32 px canvas, leaving a margin; the 10 px border ring
    // shows 2 px around it.
    var center = new System.Windows.Point(size / 2.0, size / 2.0);

    var drawing = new DrawingVisual();
    using (var dc = drawing.RenderOpen())
    {
      // Red border under the colored dot - at 16 px it would be too thin
      // to read, but it's still useful at higher resolutions. With no
      // border we just draw the bare dot.
      if (withBorder)
        dc.DrawEllipse(Brushes.Red, null, center, 10, 10);
      dc.DrawEllipse(new SolidColorBrush(color), null, center, 8, 8);
    }

    var bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
    bitmap.Render(drawing);
    // Frozen so the cached bitmap can be shared and used from any thread.
    bitmap.Freeze();

    _dotCache[key] = bitmap;
    return bitmap;
  }

  public void Dispose()
  {
    // The TaskbarItemInfo is a WPF dependency object that lives for the
    // window's lifetime, so we just clear the overlay - the window is
    // already being torn down and the GC handles the rest.
    if (_window.TaskbarItemInfo?.Overlay != null)
      _window.TaskbarItemInfo.Overlay = null;
  }
}
