/*
 * Stores the four edge lengths of a thickness as a cloneable InfoObject with value equality. Each
 * setter calls SetProperty with a condition that accepts NaN or any non-negative value, plus an
 * ArgumentOutOfRangeException factory for other values. The constructors feed these same setters.
 * Equals and GetHashCode combine all four edges, and the == and != operators wrap Equals with null
 * handling.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay(@"\{{Left},{Top},{Right},{Bottom}\}")]
    public class ThicknessInfo : InfoObject, IEquatable<ThicknessInfo>
    {
        /// <summary>
        /// A shared static instance with every edge NaN, which the setters accept and Equals treats
        /// as equal to another NaN.
        /// </summary>
        public static ThicknessInfo NaN = new ThicknessInfo(double.NaN);
        
        private double _left;
        public double Left
        {
            get
            {
                return this._left;
            }
            set
            {
                // The condition admits NaN, 0 and positive values; a value such as -0.5 fails it
                // and the supplied lambda builds an ArgumentOutOfRangeException.
                this.SetProperty<double>(value, ref this._left, nameof(Left), (double.IsNaN(value) || value >= 0.0), (() => new ArgumentOutOfRangeException(nameof(value))));
            }
        }

        private double _top;
        public double Top
        {
            get
            {
                return this._top;
            }
            set
            {
                this.SetProperty<double>(value, ref this._top, nameof(Top), (double.IsNaN(value) || value >= 0.0), (() => new ArgumentOutOfRangeException(nameof(value))));
            }
        }

        private double _right;
        public double Right
        {
            get
            {
                return this._right;
            }
            set
            {
                this.SetProperty<double>(value, ref this._right, nameof(Right), (double.IsNaN(value) || value >= 0.0), (() => new ArgumentOutOfRangeException(nameof(value))));
            }
        }

        private double _bottom;
        public double Bottom
        {
            get
            {
                return this._bottom;
            }
            set
            {
                this.SetProperty<double>(value, ref this._bottom, nameof(Bottom), (double.IsNaN(value) || value >= 0.0), (() => new ArgumentOutOfRangeException(nameof(value))));
            }
        }

        public ThicknessInfo()
        {

        }
        
        public ThicknessInfo(double uniformLength)
        {
            Bottom = uniformLength;
            Right = uniformLength;
            Top = uniformLength;
            Left = uniformLength;
        }

        /// <summary>
        /// Right and bottom are zero, so (10, 10) gives Left 10, Top 10, Right 0 and Bottom 0.
        /// </summary>
        public ThicknessInfo(double left, double top)
            : this(left, top, 0, 0)
        {
        }

        public ThicknessInfo(double left, double top, double right, double bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public override string ToString()
        {
            // The four placeholders are filled in left, top, right, bottom order, the same order
            // DebuggerDisplay shows.
            return "{0},{1},{2},{3}".ReplaceWith(Left, Top, Right, Bottom);
        }

        protected override object CloneOverride()
        {
            // Copies through the setters, so each edge passes the same range check again.
            return new ThicknessInfo
                   {
                       Left = this.Left,
                       Top = this.Top,
                       Right = this.Right,
                       Bottom = this.Bottom,
                   };
        }

        public override void Validate(ValidationResultCollection messages)
        {

        }

        public bool Equals(ThicknessInfo other)
        {
            if (other == (ThicknessInfo)null)
                return false;
            // double.Equals treats NaN as equal to NaN, so two all-NaN thicknesses are equal here,
            // matching their hash codes.
            return
                this.Left.Equals(other.Left) &&
                this.Top.Equals(other.Top) &&
                this.Right.Equals(other.Right) &&
                this.Bottom.Equals(other.Bottom);
        }

        public override bool Equals(object obj)
        {
            // A null or a non-ThicknessInfo object becomes null through the cast, and Equals then
            // returns false.
            return Equals(obj as ThicknessInfo);
        }

        public override int GetHashCode()
        {
            // The hash of 0.0 is 0, so an all-zero thickness hashes to ((17·23·23)·23)·23 =
            // 4757297; unchecked lets larger sums wrap instead of throwing.
            return unchecked((((17 * 23 + Left.GetHashCode())
            * 23 + Top.GetHashCode())
            * 23 + Right.GetHashCode())
            * 23 + Bottom.GetHashCode());
        }

        public static bool operator ==(ThicknessInfo left, ThicknessInfo right)
        {
            // Casting to object compares references, so the null test does not re-enter this
            // operator.
            if ((object)left == null)
                return (object)right == null;

            return left.Equals(right);
        }

        public static bool operator !=(ThicknessInfo left, ThicknessInfo right)
        {
            return !(left == right);
        }
    }
}
