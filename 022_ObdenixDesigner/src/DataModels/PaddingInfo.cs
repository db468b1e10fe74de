/*
 * Stores four integer padding sides for a control and exports them to XAML in one of two forms.
 * One form is separate PaddingTop, PaddingRight, PaddingBottom and PaddingLeft attributes; the
 * other is a single comma-separated Padding attribute. Both forms skip zero values, so all-zero
 * padding writes nothing. Cloning copies all four sides onto a fresh instance.
 */
using System.Diagnostics;
using System.Xml;
using System.Windows;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("({Left}, {Top}), ({Right}, {Bottom})")]
    public class PaddingInfo : DesignPropertyInfo
    {
        #region Wrapped Properties

        private int _left;
        private int _top;
        private int _bottom;
        private int _right;

        [System.ComponentModel.DataAnnotations.Display(Name = Constants.ResourceGeneral + "_Left", ResourceType = typeof(Resources), Order = 1)]
        public int Left
        {
            get { return _left; }
            set { SetProperty(value, ref _left, nameof(Left)); }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = Constants.ResourceGeneral + "_Top", ResourceType = typeof(Resources), Order = 2)]
        public int Top
        {
            get { return _top; }
            set { SetProperty(value, ref _top, nameof(Top)); }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = Constants.ResourcePaddingInfo + "_Bottom", ResourceType = typeof(Resources), Order = 3)]
        public int Bottom
        {
            get { return _bottom; }
            set { SetProperty(value, ref _bottom, nameof(Bottom)); }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = Constants.ResourceGeneral + "_Right", ResourceType = typeof(Resources), Order = 4)]
        public int Right
        {
            get { return _right; }
            set { SetProperty(value, ref _right, nameof(Right)); }
        }

        #endregion

        #region Methods

        public PaddingInfo()
        {
            // No defaults are set, so all four sides start at 0 before the object is marked
            // unchanged.
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new PaddingInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<PaddingInfo>(c =>
            {
                c.Top = Top;
                c.Right = Right;
                c.Bottom = Bottom;
                c.Left = Left;
            }));
        }

         public virtual void ToXaml(XmlTextWriter writer)
        {
             // Each side is written on its own, and only when it is nonzero. For example, Top = 5
             // with the rest 0 writes just PaddingTop="5"; negative sides are written as well.
             if (Top != 0)
             {
                 writer.WriteAttributeString("PaddingTop", Top.ToString());
             }

            if (Right != 0)
            {
                writer.WriteAttributeString("PaddingRight", Right.ToString());
            }

            if (Bottom != 0)
            {
                writer.WriteAttributeString("PaddingBottom", Bottom.ToString());
            }

            if (Left != 0)
            {
                writer.WriteAttributeString("PaddingLeft", Left.ToString());
            }
        }

        public void ToShadowFrameAttributesXaml(XmlTextWriter writer)
        {
            // One attribute covers all sides in Left, Top, Right, Bottom order and is written when
            // any side is nonzero. Left = 2 and Top = 4 give Padding="2,4,0,0", and all zeros
            // write nothing.
            if (Top != 0 || Right != 0 || Bottom != 0 || Left != 0)
            {
                writer.WriteAttributeString("Padding", $"{Left},{Top},{Right},{Bottom}");
            }
        }

        public override string ToString()
        {
            return string.Empty;
        }

        #endregion
    }
}
