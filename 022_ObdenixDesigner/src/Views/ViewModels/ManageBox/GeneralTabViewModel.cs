/*
 * Holds the editable general settings of one device for the general tab of the box management
 * dialog, and reports whether they differ from what was loaded. The constructor stores the device
 * and seeds BoxName from it. The other values and their Old… baselines are not set in this class,
 * so whatever loads the tab must assign both. Each settable property raises PropertyChanged under
 * its own name so the bindings refresh. HasChanges compares current values against the device and
 * the Old… baselines; a value assigned without its matching baseline therefore already counts as a
 * change.
 */
using Obdenix.Common.Types;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.Administration.ManageBoxViews;
using Obdenix.Designer.Views.ViewModels.ManageBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    internal class GeneralTabViewModel : ViewModelBase
    {

        private readonly GeneralTabView _view;

        /// <summary>
        /// Backs SelectedVisualization. It is not part of the HasChanges comparison.
        /// </summary>
        private VisualizationItemViewModel _selectedVisualization;

        private string _licenseName;

        private string _licenseKey;

        private string _hardwareKey;

        private string _boxName;

        private string _boxId;

        /// <summary>
        /// The device passed to the constructor. HasChanges reads its Name and BoxId as the
        /// baseline, so edited values count as changes until the device object itself carries them.
        /// </summary>
        private ObdenixDevice _device;

        /// <summary>
        /// Position in Orientations, exposed as SelectedOrientationIndex and compared with
        /// OldOrientationIndex in HasChanges.
        /// </summary>
        private int _selectedOrientationIndex;

        /// <summary>
        /// Backs SelectedKeyboardLayoutIndex, a position in KeyboardLayouts, and is compared with
        /// OldKeyboardLayoutIndex in HasChanges.
        /// </summary>
        private int _selectedKeyboardLanguageIndex;

        /// <summary>
        /// Stays null until Visualizations is assigned.
        /// </summary>
        private ObservableCollection<VisualizationItemViewModel> _visualizations;

        private bool _isCloudConnectionEnabled;

        private string _cloudId;

        private bool _isCloudHubUrlDev;
        private bool _isDebugMode;

        private string _selectedAudioOutputDeviceItem;

        private string _selectedCaptureDeviceItem;


        /// <summary>
        /// These baselines feed HasChanges. Nothing in this class sets them, so until assigned they
        /// stay 0 or null. An orientation index of 0 then matches only the first entry, Landscape.
        /// </summary>
        public int OldOrientationIndex { get; set; }

        public int OldKeyboardLayoutIndex { get; set; }

        public string OldLicenseKey { get; set; }

        /// <summary>
        /// Compared with SelectedAudioOutputDeviceItem using string ==, which is case-sensitive and
        /// treats two nulls as equal.
        /// </summary>
        public string OldSelectedAudioOutputDeviceItem { get; set; }

        public string SelectedAudioOutputDeviceItem
        {
            get
            {
                return this._selectedAudioOutputDeviceItem;
            }
            set
            {
                this._selectedAudioOutputDeviceItem = value;
                this.RaisePropertyChanged("SelectedAudioOutputDeviceItem");
            }
        }

        /// <summary>
        /// Baseline for SelectedCaptureDeviceItem, compared the same case-sensitive way as the
        /// audio output baseline.
        /// </summary>
        public string OldSelectedCaptureDeviceItem { get; set; }

        public string SelectedCaptureDeviceItem
        {
            get
            {
                return this._selectedCaptureDeviceItem;
            }
            set
            {
                this._selectedCaptureDeviceItem = value;
                this.RaisePropertyChanged("SelectedCaptureDeviceItem");
            }
        }

        /// <summary>
        /// Starts collapsed until AudioDevicesVisible is set. The two device lists below start
        /// empty rather than null, so bindings show no items before they are filled.
        /// </summary>
        private Visibility _audioDevicesVisible = Visibility.Collapsed;
        public IList<string> AudioOutputDevices { get; set; } = new List<string>();

        public IList<string> CaptureDevices { get; set; } = new List<string>();

        public Visibility AudioDevicesVisible
        {
            get { return _audioDevicesVisible; }
            set
            {
                _audioDevicesVisible = value; RaisePropertyChanged("AudioDevicesVisible");
            }
        }

        public string LicenseName
        {
            get
            {
                return this._licenseName;
            }
            set
            {
                this._licenseName = value;
                this.RaisePropertyChanged("LicenseName");
            }
        }

        public string LicenseKey
        {
            get
            {
                return this._licenseKey;
            }
            set
            {
                this._licenseKey = value;
                this.RaisePropertyChanged("LicenseKey");
            }
        }

        public string HardwareKey
        {
            get
            {
                return this._hardwareKey;
            }
            set
            {
                this._hardwareKey = value;
                this.RaisePropertyChanged("HardwareKey");
            }
        }

        public bool IsDebugMode
        {
            get
            {
                return this._isDebugMode;
            }
            set
            {
                this._isDebugMode = value;
                this.RaisePropertyChanged("IsDebugMode");
            }
        }

        public string BoxName
        {
            get
            {
                return this._boxName;
            }
            set
            {
                this._boxName = value;
                this.RaisePropertyChanged("BoxName");
            }
        }

        public string BoxId
        {
            get
            {
                return this._boxId;
            }
            set
            {
                this._boxId = value;
                this.RaisePropertyChanged("BoxId");
            }
        }

        /// <summary>
        /// Builds a fresh array of localized names on every read. SelectedOrientationIndex stores a
        /// position in this order: 0 landscape, 1 portrait, 2 landscape flipped, 3 portrait
        /// flipped. Reordering the entries would change what stored indices mean.
        /// </summary>
        public IList<string> Orientations
        {
            get
            {
                return new string[]
                {
                      ResourcesHelper.GetValue("_General_Landscape"),
                      ResourcesHelper.GetValue("_General_Portrait"),
                      ResourcesHelper.GetValue("_General_Landscape_flipped_"),
                      ResourcesHelper.GetValue("_General_Portrait_flipped_")
                };
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the index is unchanged.
        /// </summary>
        public int SelectedOrientationIndex
        {
            get
            {
                return this._selectedOrientationIndex;
            }
            set
            {
                this._selectedOrientationIndex = value;
                this.RaisePropertyChanged("SelectedOrientationIndex");
            }
        }

        /// <summary>
        /// Pairs of localized label and KeyboardLayout, rebuilt on each read. In
        /// SelectedKeyboardLayoutIndex, 0 means English and 1 means German.
        /// </summary>
        public IList<Tuple<string, KeyboardLayout>> KeyboardLayouts
        {
            get
            {
                return new List<Tuple<string, KeyboardLayout>>
                {
                    new Tuple<string, KeyboardLayout>(ResourcesHelper.GetValue("_General_English"), KeyboardLayout.English),
                    new Tuple<string, KeyboardLayout>(ResourcesHelper.GetValue("_General_German"), KeyboardLayout.German)
                };
            }
        }

        public int SelectedKeyboardLayoutIndex
        {
            get
            {
                return this._selectedKeyboardLanguageIndex;
            }
            set
            {
                this._selectedKeyboardLanguageIndex = value;
                this.RaisePropertyChanged("SelectedKeyboardLayoutIndex");
            }
        }

        public VisualizationItemViewModel SelectedVisualization
        {
            get
            {
                return this._selectedVisualization;
            }
            set
            {
                this._selectedVisualization = value;
                this.RaisePropertyChanged("SelectedVisualization");
            }
        }

        /// <summary>
        /// Replacing the collection raises PropertyChanged here. Items added to or removed from it
        /// are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<VisualizationItemViewModel> Visualizations
        {
            get
            {
                return this._visualizations;
            }
            set
            {
                this._visualizations = value;
                this.RaisePropertyChanged("Visualizations");
            }
        }

        /// <summary>
        /// A plain property without change notification. The constructor points it at the same
        /// device object as _device.
        /// </summary>
        public ObdenixDevice Device { get; set; }

        public bool IsCloudConnectionEnabled
        {
            get
            {
                return this._isCloudConnectionEnabled;
            }
            set
            {
                this._isCloudConnectionEnabled = value;
                this.RaisePropertyChanged("IsCloudConnectionEnabled");
            }
        }

        public string CloudId
        {
            get
            {
                return this._cloudId;
            }
            set
            {
                this._cloudId = value;
                this.RaisePropertyChanged("CloudId");
            }
        }

        public bool IsCloudHubUrlDev
        {
            get
            {
                return this._isCloudHubUrlDev;
            }
            set
            {
                this._isCloudHubUrlDev = value;
                this.RaisePropertyChanged("IsCloudHubUrlDev");
            }
        }

        /// <summary>
        /// BoxName is assigned through its property, so PropertyChanged already fires during
        /// construction. A null device throws when Name is read.
        /// </summary>
        public GeneralTabViewModel(GeneralTabView view, ObdenixDevice device)
        {
            this._view = view;
            this._device = device;
            Device = this._device;
            this.BoxName = device.Name;
        }

        /// <summary>
        /// Returns true at the first difference found and false when none is found. Only box name,
        /// box id, license key, orientation, keyboard layout and the two audio selections take
        /// part. IsDebugMode, the cloud properties, HardwareKey and the visualization selection do
        /// not affect the result.
        /// </summary>
        internal bool HasChanges()
        {
            // The name is compared ignoring case. With a device name "Lobby", BoxName "LOBBY"
            // passes this test, while "Lobby 2" returns true.
            if (!string.Equals(_device.Name, BoxName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // The constructor does not set BoxId, so it starts null. Null against null is equal,
            // but null against a device id counts as a change. The comparison is ordinal, so case
            // matters.
            if (!string.Equals(_device.BoxId, this.BoxId, StringComparison.Ordinal))
            {
                return true;
            }

            // The license key is checked against OldLicenseKey, not the device, and ordinally. A
            // differing case, such as "abc" versus "ABC", is a change.
            if (!string.Equals(this.OldLicenseKey, this._licenseKey, StringComparison.Ordinal))
            {
                return true;
            }

            if (this.OldOrientationIndex != this._selectedOrientationIndex)
            {
                return true;
            }

            if (this.OldKeyboardLayoutIndex != this._selectedKeyboardLanguageIndex)
            {
                return true;
            }



            // String == compares by value and case-sensitively, with two nulls equal.
            if (this.SelectedAudioOutputDeviceItem != this.OldSelectedAudioOutputDeviceItem)
            {
                return true;
            }

            if (this.SelectedCaptureDeviceItem != this.OldSelectedCaptureDeviceItem)
            {
                return true;
            }


            return false;
        }
    }
}
