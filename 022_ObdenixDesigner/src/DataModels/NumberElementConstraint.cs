/*
 * A number constraint that holds an optional range and step size, which default to 0 to 100 in
 * steps of 1.
 */
using System;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;

namespace Obdenix.Designer.DataModels
{
  [AssociatedFunctionScriptControl(typeof(EditFunctionScriptNumberConstraint))]
  public class NumberElementConstraint : DataElementConstraint
  {
    public double? Min { get; set; }

    public double? Max { get; set; }

    public double? TickSize { get; set; }

    internal NumberElementConstraint()
      : base()
    {
      this.Type = ConstraintType.NumberConstraint;
      this.Min = 0.0;
      this.Max = 100.0;
      this.TickSize = 1.0;
    }

    /// <summary>
    /// A null Min or Max rejects the value. A TickSize of 0 accepts anything in range, while a null
    /// TickSize rejects it. Otherwise the value must lie a whole number of steps above Min, within
    /// 1e-9; with Min 0 and TickSize 0.5, 2.5 passes and 2.3 fails.
    /// </summary>
    public bool ValidateValue(double value)
    {
      if (value >= this.Min && value <= this.Max)
      {
        if (this.TickSize == 0)
          return true;

        // nun noch die Schrittweite einhalten.
        var step = (value - this.Min) / this.TickSize;
        if (step.HasValue && Math.Abs(step.Value - Math.Round(step.Value)) < 1e-9)
          return true;
      }

      return false;
    }

    #region ICloneable Members

    public override object Clone()
    {
      return new NumberElementConstraint()
      {
        Min = this.Min,
        Max = this.Max,
        TickSize = this.TickSize,
      };
    }

    #endregion
  }
}
