/*
 * Exposes WPF brushes to MoonSharp Lua scripts. BrushesUserData registers one read-only member for
 * each named color in Colors, backed by a BrushesDescriptor that returns a new SolidColorBrush of
 * that color on every read. FromHex and ToString run through DispatcherHelper.Run.
 */
namespace Obdenix.Runtime.Scripting
{
  using MoonSharp.Interpreter;
  using MoonSharp.Interpreter.Interop;
  using MoonSharp.Interpreter.Interop.BasicDescriptors;
  using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
  using System.Reflection;
  using System.Windows.Media;

  internal class BrushesDescriptor : HardwiredMemberDescriptor
  {
    protected Color Color { get; set; }

    public BrushesDescriptor(string name, Color color)
      : base(typeof(SolidColorBrush), name, isStatic: false, MemberDescriptorAccess.CanRead)
    {
      Color = color;
    }

    protected override object GetValueImpl(Script script, object obj)
    {
      return new SolidColorBrush(Color);
    }
  }

  internal class BrushesUserData : ComplexElementUserData<SolidColorBrush>
  {
    [MoonSharpVisible(true)]
    public static SolidColorBrush FromHex(string color)
    {
      return DispatcherHelper.Run(() => new SolidColorBrush((Color)ColorConverter.ConvertFromString(color)));
    }
    
    [MoonSharpVisible(true)]
    public static string ToString(Brush brush)
    {
      return DispatcherHelper.Run(() => brush?.ToString());
    }

    public BrushesUserData()
      : base(new SolidColorBrush(Colors.Transparent))
    {
      // Reflection over Colors is skipped when CachedMembersUsed is set. Otherwise each named
      // color becomes a member, so "Red" yields a brush of Colors.Red.
      if (!CachedMembersUsed)
      {
        foreach (var color in typeof(Colors).GetRuntimeProperties())
        {
          AddMember(color.Name, new BrushesDescriptor(color.Name, (Color)color.GetValue(null)));
        }

        UpdateMemberCache();
      }
    }

    /// <summary>
    /// The key is the type name, so every instance of this class maps to the same cached member
    /// set.
    /// </summary>
    protected override string GetCacheKey()
    {
      return GetType().Name ?? "";
    }
  }
}
