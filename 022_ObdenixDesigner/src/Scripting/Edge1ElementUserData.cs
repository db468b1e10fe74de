/*
 * Gives scripts an edge object whose property members are registered read-only, since the base
 * receives true, and adds edge functions that check their arguments. SetOutputPin checks the edge
 * type of the owning edge list. The PlaySound overloads accept a sound by enum value or by name,
 * with an optional volume. A failed check throws a MessageException with a localized text.
 */
namespace Obdenix.Designer.Scripting
{
    using System;
    using System.Linq;
    using Obdenix.Common.Exceptions;
    using Obdenix.Designer.Core.Edge;
    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;

    internal class Edge1ElementUserData : ObjectElementUserData
    {
        /// <summary>
        /// Owning edge list; only its EdgeType is read, to gate SetOutputPin.
        /// </summary>
        private readonly EdgeListElementInfo edgeList;

        public Edge1ElementUserData(ObjectElementInfo edge, EdgeListElementInfo edgeList)
            : base(edge, true)
        {
            this.edgeList = edgeList;
        }

        #region Obdenix Edge 1 functions

        [MoonSharpVisible(true)]
        public void SetOutputPin(int pin, bool value)
        {
            if (this.edgeList.EdgeType != ObdenixEdgeType.Edge1)
            {
                throw new MessageException(ResourcesHelper.GetValue("EdgeElementUserData_FunctionSetOutputPinOnlyValidForEdge1"));
            }
        }

        [MoonSharpVisible(true)]
        public void PlaySound(int sound)
        {
            if (!Enum.IsDefined(typeof(EdgeSoundEfxEnum), sound))
            {
                // Enum.GetValues sorts by unsigned value, so Last() gives the highest defined
                // sound, which is reported as the upper bound of the valid range.
                throw new MessageException(ResourcesHelper.GetValue("EdgeElementUserData_0_IsNotAValidIndexForASoundIndexMustBeBetween0And_1_", sound, (int)Enum.GetValues(typeof(EdgeSoundEfxEnum)).Cast<EdgeSoundEfxEnum>().Last()));
            }
        }

        [MoonSharpVisible(true)]
        public void PlaySound(int sound, int volume)
        {
            if (!Enum.IsDefined(typeof(EdgeSoundEfxEnum), sound))
            {
                throw new MessageException(ResourcesHelper.GetValue("EdgeElementUserData_0_IsNotAValidIndexForASoundIndexMustBeBetween0And_1_", sound, (int)Enum.GetValues(typeof(EdgeSoundEfxEnum)).Cast<EdgeSoundEfxEnum>().Last()));
            }

            // The range is inclusive: 0 and 100 pass, -1 and 101 throw.
            if (volume < 0 || (volume > 100))
            {
                throw new MessageException(ResourcesHelper.GetValue("EdgeElementUserData_TheVolumeMustBeBetween0and100"));
            }
        }

        [MoonSharpVisible(true)]
        public void PlaySound(string sound)
        {
            // Enum.TryParse here matches names case-sensitively and also accepts numeric strings,
            // whether or not a member has that value.
            if (!Enum.TryParse(sound, out EdgeSoundEfxEnum _))
            {
                throw new MessageException(ResourcesHelper.GetValue("EdgeElementUserData_Sound_0_NotFound", sound));
            }
        }

        [MoonSharpVisible(true)]
        public void PlaySound(string sound, int volume)
        {
            if (!Enum.TryParse(sound, out EdgeSoundEfxEnum _))
            {
                throw new MessageException(ResourcesHelper.GetValue("EdgeElementUserData_Sound_0_NotFound", sound));
            }

            if (volume < 0 || (volume > 100))
            {
                throw new MessageException(ResourcesHelper.GetValue("EdgeElementUserData_TheVolumeMustBeBetween0and100"));
            }
        }

        #endregion
    }
}
