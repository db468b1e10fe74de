/*
 * Backs a dialog for testing an edge device connection. It copies the device's name, identifier
 * and IP address and holds a checked state for four inputs and four outputs. It also holds a free
 * text, a connected flag, and a list of sound effects with a selected index. Each property raises
 * PropertyChanged on every assignment, with no equality check. The constructor clears all states
 * and builds the sound list from EdgeSoundEfxEnum.
 */
namespace Obdenix.Designer.ViewModels
{
    using Obdenix.Designer.Core;
    using Obdenix.Designer.Core.Edge;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class EdgeCheckConnectionDialogViewModel : ViewModelBase
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        private string _ipAddress;
        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                RaisePropertyChanged(nameof(IPAddress));
            }
        }

        private string _identifier;
        public string Identifier
        {
            get { return _identifier; }
            set
            {
                _identifier = value;
                RaisePropertyChanged(nameof(Identifier));
            }
        }

        /// <summary>
        /// Checked states for inputs 0 to 3 and outputs 0 to 3; all are false after construction.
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

        public bool In0IsChecked
        {
            get { return _in0IsChecked; }
            set
            {
                _in0IsChecked = value;
                RaisePropertyChanged(nameof(In0IsChecked));
            }
        }

        public bool In1IsChecked
        {
            get { return _in1IsChecked; }
            set
            {
                _in1IsChecked = value;
                RaisePropertyChanged(nameof(In1IsChecked));
            }
        }

        public bool In2IsChecked
        {
            get { return _in2IsChecked; }
            set
            {
                _in2IsChecked = value;
                RaisePropertyChanged(nameof(In2IsChecked));
            }
        }

        public bool In3IsChecked
        {
            get { return _in3IsChecked; }
            set
            {
                _in3IsChecked = value;
                RaisePropertyChanged(nameof(In3IsChecked));
            }
        }

        public bool Out0IsChecked
        {
            get { return _out0IsChecked; }
            set
            {
                _out0IsChecked = value;
                RaisePropertyChanged(nameof(Out0IsChecked));
            }
        }

        public bool Out1IsChecked
        {
            get { return _out1IsChecked; }
            set
            {
                _out1IsChecked = value;
                RaisePropertyChanged(nameof(Out1IsChecked));
            }
        }

        public bool Out2IsChecked
        {
            get { return _out2IsChecked; }
            set
            {
                _out2IsChecked = value;
                RaisePropertyChanged(nameof(Out2IsChecked));
            }
        }

        public bool Out3IsChecked
        {
            get { return _out3IsChecked; }
            set
            {
                _out3IsChecked = value;
                RaisePropertyChanged(nameof(Out3IsChecked));
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }


        private bool _connected;
        public bool Connected
        {
            get { return _connected; }
            set
            {
                _connected = value;
                RaisePropertyChanged(nameof(Connected));
            }
        }



		/// <summary>
		/// Sounds is exposed as an IEnumerable, so the query assigned in the constructor stays lazy
		/// and is evaluated again on each enumeration.
		/// </summary>
		private IEnumerable<EdgeSoundEfxEnum> _sounds;
		private int _soundIndex;

		public IEnumerable<EdgeSoundEfxEnum> Sounds
		{
			get { return _sounds; }
			set
			{
				_sounds = value;
				RaisePropertyChanged(nameof(Sounds));
			}
		}

		public int SoundIndex
		{
			get { return _soundIndex; }
			set
			{
				_soundIndex = value;
				RaisePropertyChanged(nameof(SoundIndex));
			}
		}

		/// <summary>
		/// Copies the three identity fields once, so later changes on the device object are not
		/// picked up; a null device throws on the first read.
		/// </summary>
		public EdgeCheckConnectionDialogViewModel(ObdenixEdgeDevice edge)
        {
            Name = edge.Name;
            Identifier = edge.Identifier;
            IPAddress = edge.IPAddress;

            // These false assignments equal the defaults, but each goes through its setter and
            // raises a change notice.
            In0IsChecked = false;
            In1IsChecked = false;
            In2IsChecked = false;
            In3IsChecked = false;

            Out0IsChecked = false;
            Out1IsChecked = false;
            Out2IsChecked = false;
            Out3IsChecked = false;

            // Text starts empty rather than null, so the view receives a string from the start.
            Text = String.Empty;
            Connected = false;

			// Keeps only enum members whose integer value is 0 or more, so a member defined as -1
			// would not be offered; because Where is deferred, the filter runs each time Sounds is
			// enumerated.
			Sounds = Enum.GetValues(typeof(EdgeSoundEfxEnum)).Cast<EdgeSoundEfxEnum>().Where(v => (int)v >= 0);
			SoundIndex = 0;
		}
    }
}
