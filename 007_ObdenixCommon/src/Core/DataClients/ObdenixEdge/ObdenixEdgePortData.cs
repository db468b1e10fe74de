/*
 * Holds one port's voltage, an optional separate value and a changed flag, all fixed at
 * construction.
 */
namespace Obdenix.Common.Core.DataClients.ObdenixEdge
{
    public class ObdenixEdgePortData
    {
        private double? _value;

        public double Voltage { get; }
        /// <summary>
        /// Falls back to the voltage when no value was given, so (3.3, null, …) yields 3.3.
        /// </summary>
        public double Value => _value ?? Voltage;
        public bool Changed { get; }

        public ObdenixEdgePortData(double voltage, double? value, bool changed)
        {
            Voltage = voltage;
            _value = value;
            Changed = changed;
        }
    }
}
