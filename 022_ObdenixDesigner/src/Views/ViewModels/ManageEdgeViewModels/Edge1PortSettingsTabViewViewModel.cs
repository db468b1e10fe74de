/*
 * Backs a port-settings tab for an edge device with four input and four output check flags, a free
 * text, a choice of sound effects and a data-connection status. The constructor clears every flag
 * and the text, offers the sound effects with non-negative values and starts at index 0. Setting
 * DataConnectionState also picks the localized connected or not-available text, or an empty
 * string, as on the data tab.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;

namespace Obdenix.Designer.Views.ViewModels.ManageEdgeViewModels
{
    internal class Edge1PortSettingsTabViewViewModel : ViewModelBase
    {
        private string _name;
        /// <summary>
        /// In0 to In3 and Out0 to Out3 are independent flags; nothing in this class ties a flag to
        /// another flag or to the text.
        /// </summary>
        private bool _in0IsChecked;
        private bool _in1IsChecked;
        private bool _in2IsChecked;
        private bool _in3IsChecked;
        private bool _out0IsChecked;
        private bool _out1IsChecked;
        private bool _out2IsChecked;
        private bool _out3IsChecked;
        private string _text;
        private IEnumerable<EdgeSoundEfxEnum> _sounds;
        private int _soundIndex;
        private DeviceHealthState _dataConnectionState;
        private string _dataConnectionStateText;
        /// <summary>
        /// Localized status texts, read once in the constructor and used by the DataConnectionState
        /// setter.
        /// </summary>
        private readonly string _notAvailableText;
        private readonly string _connectedText;

        #region public properties

        public string Name
        {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        public bool In0IsChecked
        {
            get => _in0IsChecked;
            set => SetProperty(value, ref _in0IsChecked, nameof(In0IsChecked));
        }

        public bool In1IsChecked
        {
            get => _in1IsChecked;
            set => SetProperty(value, ref _in1IsChecked, nameof(In1IsChecked));
        }

        public bool In2IsChecked
        {
            get => _in2IsChecked;
            set => SetProperty(value, ref _in2IsChecked, nameof(In2IsChecked));
        }

        public bool In3IsChecked
        {
            get => _in3IsChecked;
            set => SetProperty(value, ref _in3IsChecked, nameof(In3IsChecked));
        }

        public bool Out0IsChecked
        {
            get => _out0IsChecked;
            set => SetProperty(value, ref _out0IsChecked, nameof(Out0IsChecked));
        }

        public bool Out1IsChecked
        {
            get => _out1IsChecked;
            set => SetProperty(value, ref _out1IsChecked, nameof(Out1IsChecked));
        }

        public bool Out2IsChecked
        {
            get => _out2IsChecked;
            set => SetProperty(value, ref _out2IsChecked, nameof(Out2IsChecked));
        }

        public bool Out3IsChecked
        {
            get => _out3IsChecked;
            set => SetProperty(value, ref _out3IsChecked, nameof(Out3IsChecked));
        }

        public string Text
        {
            get => _text;
            set => SetProperty(value, ref _text, nameof(Text));
        }

        public IEnumerable<EdgeSoundEfxEnum> Sounds
        {
            get => _sounds;
            set => SetProperty(value, ref _sounds, nameof(Sounds));
        }

        /// <summary>
        /// Position within Sounds; the class does not check it against the number of sounds.
        /// </summary>
        public int SoundIndex
        {
            get => _soundIndex;
            set => SetProperty(value, ref _soundIndex, nameof(SoundIndex));
        }

        /// <summary>
        /// Running gives the connected text, Failed the not-available text and every other state an
        /// empty string; the text is updated before the state is stored.
        /// </summary>
        public DeviceHealthState DataConnectionState
        {
            get => _dataConnectionState;
            set
            {
                DataConnectionStateText = value switch
                {
                    DeviceHealthState.Running => _connectedText,
                    DeviceHealthState.Failed => _notAvailableText,
                    _ => "",
                };
                SetProperty(value, ref _dataConnectionState, nameof(DataConnectionState));
            }
        }

        public string DataConnectionStateText
        {
            get => _dataConnectionStateText;
            set => SetProperty(value, ref _dataConnectionStateText, nameof(DataConnectionStateText));
        }

        #endregion

        #region constructor

        public Edge1PortSettingsTabViewViewModel(string name)
        {
            Name = name;
            // Loaded before DataConnectionState is assigned, since its setter reads these fields.
            _notAvailableText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_NotAvailable");
            _connectedText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Connected");


            // None maps to an empty status text, so the tab starts with no connection message.
            DataConnectionState = DeviceHealthState.None;
            In0IsChecked = false;
            In1IsChecked = false;
            In2IsChecked = false;
            In3IsChecked = false;
            Out0IsChecked = false;
            Out1IsChecked = false;
            Out2IsChecked = false;
            Out3IsChecked = false;
            Text = string.Empty;
            // Keeps only EdgeSoundEfxEnum members whose integer value is zero or more, so negative
            // members are never offered. Where is deferred, so the filter runs again each time
            // Sounds is enumerated.
            Sounds = Enum.GetValues(typeof(EdgeSoundEfxEnum)).Cast<EdgeSoundEfxEnum>().Where(v => (int)v >= 0);
            SoundIndex = 0;
        }

        #endregion

        #region public methods

        #endregion

        #region internal and private methods

        /// <summary>
        /// Always returns false; no setting on this tab counts as an unsaved change.
        /// </summary>
        internal bool HasChanges()
        {
            return false;
        }

        #endregion
    }
}
