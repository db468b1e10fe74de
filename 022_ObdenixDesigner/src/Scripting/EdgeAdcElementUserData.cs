/*
 * Gives scripts an ADC edge object whose properties are registered read-only, plus a Setpin
 * function that throws a localized MessageException unless the owning edge list is of type
 * EdgeAdc.
 */
namespace Obdenix.Designer.Scripting
{
    using Obdenix.Common.Exceptions;
    using Obdenix.Designer.Core.Edge;
    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;

    internal class EdgeAdcElementUserData : ObjectElementUserData
    {
        /// <summary>
        /// Owning edge list, read only to check its EdgeType in Setpin.
        /// </summary>
        private readonly EdgeListElementInfo edgeList;

        public EdgeAdcElementUserData(ObjectElementInfo edge, EdgeListElementInfo edgeList)
            : base(edge, true)
        {
            this.edgeList = edgeList;
        }

        #region Obdenix Edge Adc functions

        [MoonSharpVisible(true)]
        public void Setpin(int pin, bool value)
        {
            if (this.edgeList.EdgeType != ObdenixEdgeType.EdgeAdc)
            {
                throw new MessageException(ResourcesHelper.GetValue("EdgeElementUserData_FunctionSetOutputPinOnlyValidForEdge1"));
            }
        }
        #endregion
    }
}
