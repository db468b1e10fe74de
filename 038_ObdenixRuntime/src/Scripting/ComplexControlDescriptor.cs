/*
 * Lets Lua scripts reach named WPF controls through typed user-data wrappers.
 * ComplexControlDescriptor is a read-only member that asks the script object, as an
 * IControlProvider, for the control with its own name. It returns a single wrapper, created on the
 * first successful lookup and pointed at the current control on later reads.
 * ComplexControlUserData adds a script-visible IsVisible flag that maps onto the element's
 * Visibility.
 */
namespace Obdenix.Runtime.Scripting
{
  using MoonSharp.Interpreter;
  using MoonSharp.Interpreter.Interop;
  using MoonSharp.Interpreter.Interop.BasicDescriptors;
  using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
  using System;
  using System.Windows;

  internal abstract class ComplexControlDescriptor<TControl, TUserData> : HardwiredMemberDescriptor where TUserData : DynamicUserData<TControl> where TControl : FrameworkElement
  {
    protected TUserData? UserData { get; set; }

    public ComplexControlDescriptor(string name)
      : base(typeof(TUserData), name, isStatic: false, MemberDescriptorAccess.CanRead)
    {
    }

    protected override object GetValueImpl(Script script, object obj)
    {
      // When the lookup yields no TControl, the member reads as null and any cached wrapper is
      // kept unchanged.
      if ((obj as IControlProvider).RunIfNotNull(p => p.GetControl(Name)) is TControl control)
      {
        if (UserData == null)
        {
          // TUserData needs a public constructor that accepts the control, because Activator
          // passes the control as the only argument.
          UserData = (TUserData)Activator.CreateInstance(typeof(TUserData), control);
        }
        else
        {
          UserData.SetValue(control);
        }

        return UserData;
      }
      return null;
    }

    protected override void SetValueImpl(Script script, object obj, object value)
    {
      throw new NotSupportedException("Unable to assign value.");
    }
  }

  public abstract class ComplexControlUserData<T> : ComplexElementUserData<T> where T : class
  {
    [MoonSharpVisible(true)]
    public bool IsVisible
    {
      get
      {
        // Hidden and Collapsed both read as false, and so does a value that is not a UIElement.
        return (Value as UIElement) is UIElement uiElement && uiElement.Visibility == Visibility.Visible;
      }
      set
      {
        if ((Value as UIElement) is UIElement uiElement)
        {
          // Visibility is written only when the state actually changes. Hiding uses Collapsed, so
          // the element also gives up its layout space.
          if ((uiElement.Visibility == Visibility.Visible) != value)
          {
            uiElement.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
          }
        }
      }
    }

    public ComplexControlUserData(T value) 
      : this(value, null)
    {
    }

    public ComplexControlUserData(T value, string? cacheKey)
      : base(value, cacheKey)
    {
    }
  }
}
