/*
 * Backs the settings of one port: live voltage and value texts, a VCC switch, and a mapping of
 * voltage-to-value entries with a report delta and a decimal count. ReportRequiredDelta and
 * ValueDecimals write straight into Mapping, so Mapping must be set before either is assigned; the
 * constructor gives Mapping and OldMapping empty instances. HasChanges compares Mapping against
 * the OldMapping baseline.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Core.Edge;
using System.Linq;

namespace Obdenix.Designer.Views.ViewModels.ManageEdgeViewModels
{
    internal class PortSettingsTabViewViewModel : ViewModelBase
    {
        private string _voltageText;
        private string _valueText;
        private bool _vccEnabled;
        private double _reportRequiredDelta;
        private int _valueDecimals;
        private EdgePortMappingEntryCollectionInfo _mapping;
        private bool _reportRequiredDeltaEdit;
        private bool _valueDecimalsEdit;

        #region public properties

        public string VoltageText
        {
            get => _voltageText;
            set => SetProperty(value, ref _voltageText, nameof(VoltageText));
        }

        public string ValueText
        {
            get => _valueText;
            set => SetProperty(value, ref _valueText, nameof(ValueText));
        }

        /// <summary>
        /// Stores a value and copies it into Mapping.ReportRequiredDelta only when it differs
        /// exactly from the current double.
        /// </summary>
        public double ReportRequiredDelta
        {
            get => _reportRequiredDelta;
            set
            {
                if (value != _reportRequiredDelta)
                {
                    SetProperty(value, ref _reportRequiredDelta, nameof(ReportRequiredDelta));
                    Mapping.ReportRequiredDelta = value;
                }
            }
        }

        /// <summary>
        /// Unlike ReportRequiredDelta, this writes into Mapping on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public int ValueDecimals
        {
            get => _valueDecimals;
            set
            {
                SetProperty(value, ref _valueDecimals, nameof(ValueDecimals));
                Mapping.ValueDecimals = value;
            }
        }

        public bool VccEnabled
        {
            get => _vccEnabled;
            set => SetProperty(value, ref _vccEnabled, nameof(VccEnabled));
        }

        public EdgePortMappingEntryCollectionInfo Mapping
        {
            get => _mapping;
            set
            {
                _mapping = value;
                RaisePropertyChanged(nameof(Mapping));
            }
        }

        public bool ReportRequiredDeltaEdit
        {
            get => _reportRequiredDeltaEdit;
            set => SetProperty(value, ref _reportRequiredDeltaEdit, nameof(ReportRequiredDeltaEdit));
        }

        public bool ValueDecimalsEdit
        {
            get => _valueDecimalsEdit;
            set => SetProperty(value, ref _valueDecimalsEdit, nameof(ValueDecimalsEdit));
        }

        public EdgePortMappingEntryCollectionInfo OldMapping { get; set; }

        #endregion

        #region constructor

        public PortSettingsTabViewViewModel()
        {
            // Both readings show "n/a" until real values are assigned.
            ValueText = "n/a";
            VoltageText = "n/a";
            Mapping = new EdgePortMappingEntryCollectionInfo();
            OldMapping = new EdgePortMappingEntryCollectionInfo();
            ReportRequiredDeltaEdit = false;
            ValueDecimalsEdit = false;
        }

        #endregion

        #region public methods

        #endregion

        #region internal and private methods

        /// <summary>
        /// Checks run cheapest first. A null Mapping means no changes; a null baseline or a set
        /// ReportRequiredDeltaEdit means changes. Then the delta, the decimals and the entry count
        /// are compared before any entry.
        /// </summary>
        internal bool HasChanges()
        {
            if (Mapping == null)
            {
                return false;
            }

            if (OldMapping == null)
            {
                return true;
            }

            if (ReportRequiredDeltaEdit)
            {
                return true;
            }

            if (Mapping.ReportRequiredDelta != OldMapping.ReportRequiredDelta)
            {
                return true;
            }

            if (Mapping.ValueDecimals != OldMapping.ValueDecimals)
            {
                return true;
            }

            if (Mapping.Count != OldMapping.Count)
            {
                return true;
            }

            // Both lists are sorted by the entries' own ordering, so the same entries in a
            // different order compare equal. The loop can index both by oldMapping.Count only
            // because the counts were found equal above.
            var newMapping = Mapping.OrderBy(m => m).ToList();
            var oldMapping = OldMapping.OrderBy(m => m).ToList();

            for (int i = 0; i < oldMapping.Count; i++)
            {
                var newEntry = newMapping[i];
                var oldEntry = oldMapping[i];
                // Only Voltage and Value are compared, exactly: old (1.0, 10) and new (1.0, 12) at
                // the same position report a change.
                if (newEntry.Voltage != oldEntry.Voltage || newEntry.Value != oldEntry.Value)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
