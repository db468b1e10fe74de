// Stand-in for AudioSwitcher.AudioApi.CoreAudio (Windows Core Audio device control). The sound
// devices behind it are hardware this machine lacks and are not rebuilt: the controller lists no
// playback or capture device, so the runtime's device lists are empty and no index can be set.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AudioSwitcher.AudioApi.CoreAudio
{
    public class CoreAudioDevice : IDevice
    {
        private readonly CoreAudioController _controller;

        internal CoreAudioDevice(CoreAudioController controller, string fullName, DeviceState state, bool isCapture)
        {
            _controller = controller;
            FullName = fullName;
            State = state;
            IsCapture = isCapture;
        }

        public string FullName { get; }
        public DeviceState State { get; }
        internal bool IsCapture { get; }
        public bool IsDefaultDevice => (IsCapture ? _controller.DefaultCaptureDevice : _controller.DefaultPlaybackDevice) == this;

        public Task<bool> SetAsDefaultAsync()
        {
            if (State != DeviceState.Active)
            {
                return Task.FromResult(false);
            }
            if (IsCapture)
            {
                _controller.DefaultCaptureDevice = this;
            }
            else
            {
                _controller.DefaultPlaybackDevice = this;
            }
            return Task.FromResult(true);
        }
    }

    public class CoreAudioController
    {
        private readonly List<CoreAudioDevice> _devices = new();

        public CoreAudioDevice DefaultPlaybackDevice { get; internal set; }
        public CoreAudioDevice DefaultCaptureDevice { get; internal set; }

        public Task<IEnumerable<CoreAudioDevice>> GetPlaybackDevicesAsync() =>
            Task.FromResult<IEnumerable<CoreAudioDevice>>(_devices.FindAll(d => !d.IsCapture));

        public Task<IEnumerable<CoreAudioDevice>> GetCaptureDevicesAsync() =>
            Task.FromResult<IEnumerable<CoreAudioDevice>>(_devices.FindAll(d => d.IsCapture));
    }
}
