/*
 * Provides a XAML markup extension that supplies the values of an enum type, for example as an
 * ItemsSource. The EnumType setter checks the type when it is assigned, and ProvideValue later
 * reads the stored type. A nullable enum is also accepted, and for it the returned array has one
 * extra leading slot.
 */
namespace Obdenix.Designer.Controls
{
  using System;
  using System.Windows.Markup;

  public class EnumBindingSourceExtension : MarkupExtension
  {
    public EnumBindingSourceExtension()
    {
    }

    public EnumBindingSourceExtension(Type enumType)
    {
      EnumType = enumType;
    }

    public Type EnumType
    {
      get { return _enumType; }
      set
      {
        if (_enumType != value)
        {
          if (value != null)
          {
            // Nullable.GetUnderlyingType returns null for a non-nullable type, so the check falls
            // back to the type itself. A Nullable<SomeEnum> therefore passes, while a plain int
            // throws.
            var enumType = Nullable.GetUnderlyingType(value) ?? value;

            if (!enumType.IsEnum)
            {
              throw new ArgumentException("Type must be an Enum type.");
            }
          }

          _enumType = value;
        }
      }
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      if (_enumType == null)
      {
        throw new InvalidOperationException("The EnumType must be defined.");
      }

      var enumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;

      var enumValues = Enum.GetValues(enumType);

      if (enumType == _enumType)
      {
        return enumValues;
      }

      // For a nullable enum with three members, this builds a four-element array of the nullable
      // type. Index 0 keeps its default null, which gives an empty choice, and the loop shifts
      // each member up by one.
      var tempArray = Array.CreateInstance(_enumType, enumValues.Length + 1);
      for (var i = 0; i < enumValues.Length; i++)
      {
        tempArray.SetValue(enumValues.GetValue(i), i + 1);
      }
      return tempArray;
    }

    private Type _enumType;
  }
}
