/*
 * Backs a dialog that checks the connection to an edge device. It copies the device's name,
 * identifier and IP address, then holds a value and a voltage for each of inputs 0 to 3, plus a
 * connected flag for the view. Every property raises PropertyChanged on each assignment, even when
 * the new value equals the old one, so each write of a reading reaches the view.
 */
namespace Obdenix.Designer.ViewModels
{
    using Obdenix.Designer.Core;

    internal class EdgeAdcCheckConnectionDialogViewModel : ViewModelBase
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            // Assigns and notifies with no equality check, the same pattern every property here
            // follows.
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
        /// Backing fields for inputs 0 to 3, each input having both a voltage and a separate value;
        /// the constructor starts all of them at 0.
        /// </summary>
        private double _in0Voltage;
        private double _in1Voltage;
        private double _in2Voltage;
        private double _in3Voltage;
        private double _in0Value;
        private double _in1Value;
        private double _in2Value;
        private double _in3Value;

        public double In0Value
        {
            get { return _in0Value; }
            set
            {
                _in0Value = value;
                RaisePropertyChanged(nameof(In0Value));
            }
        }
        public double In1Value
        {
            get { return _in1Value; }
            set
            {
                _in1Value = value;
                RaisePropertyChanged(nameof(In1Value));
            }
        }
        public double In2Value
        {
            get { return _in2Value; }
            set
            {
                _in2Value = value;
                RaisePropertyChanged(nameof(In2Value));
            }
        }
        public double In3Value
        {
            get { return _in3Value; }
            set
            {
                _in3Value = value;
                RaisePropertyChanged(nameof(In3Value));
            }
        }

        public double In0Voltage
        {
            get { return _in0Voltage; }
            set
            {
                _in0Voltage = value;
                RaisePropertyChanged(nameof(In0Voltage));
            }
        }
        public double In1Voltage
        {
            get { return _in1Voltage; }
            set
            {
                _in1Voltage = value;
                RaisePropertyChanged(nameof(In1Voltage));
            }
        }
        public double In2Voltage
        {
            get { return _in2Voltage; }
            set
            {
                _in2Voltage = value;
                RaisePropertyChanged(nameof(In2Voltage));
            }
        }
        public double In3Voltage
        {
            get { return _in3Voltage; }
            set
            {
                _in3Voltage = value;
                RaisePropertyChanged(nameof(In3Voltage));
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
        /// Reads the device's Name, Identifier and IPAddress once, so later changes on the device
        /// object are not picked up; a null device throws on the first read.
        /// </summary>
        public EdgeAdcCheckConnectionDialogViewModel(ObdenixEdgeDevice edge)
        {
            Name = edge.Name;
            Identifier = edge.Identifier;
            IPAddress = edge.IPAddress;
            // These zero assignments match the field defaults but go through the setters, so each
            // one also raises PropertyChanged.
            In0Value = 0;
            In1Value = 0;
            In2Value = 0;
            In3Value = 0;
            In0Voltage = 0;
            In1Voltage = 0;
            In2Voltage = 0;
            In3Voltage = 0;
            Connected = false;
        }
    }
}
