namespace Obdenix.Runtime
{
    public static class SoundHelper
    {
        /// <summary>
        /// A single shared player means that a new sound stops the previous one.
        /// </summary>
        private static System.Media.SoundPlayer _soundPlayer = new System.Media.SoundPlayer();

        /// <summary>
        /// Likewise one audio player: a new audio file stops the one playing.
        /// </summary>
        private static System.Windows.Media.MediaPlayer _mediaPlayer;

        public static void PlaySound(string soundName)
        {
            try
            {
                // The sound name maps to the resource "Obdenix.Common.Sounds.{name}.wav" in the
                // assembly that contains Crypto.
                using (var stream = typeof(Obdenix.Common.CryptoBase).Assembly.GetManifestResourceStream("Obdenix.Common.Sounds." + soundName + ".wav"))
                {
                    _soundPlayer.Stream = stream ?? throw new System.ArgumentException("Sound with name '" + soundName + "' is not available.");
                    _soundPlayer.Load();
                    // Play is asynchronous, but Load has already read the whole stream, so
                    // disposing the stream afterwards does not stop playback.
                    _soundPlayer.Play();
                }
            }
            catch (System.Exception ex)
            {
                // Failures are only logged and never passed on to the caller.
                Obdenix.Common.Logging.Log.Error(ex);
            }
        }

        /// <summary>
        /// Plays an audio file (mp3, wav) on the dispatcher; with seconds above zero it stops after
        /// that time. Failures are only logged.
        /// </summary>
        public static void PlayAudio(System.Uri source, double seconds) => DispatcherHelper.Run(() =>
        {
            try
            {
                _mediaPlayer?.Stop();
                var player = _mediaPlayer = new System.Windows.Media.MediaPlayer();
                player.Open(source);
                player.Play();

                if (seconds > 0)
                {
                    var timer = new System.Windows.Threading.DispatcherTimer { Interval = System.TimeSpan.FromSeconds(seconds) };
                    timer.Tick += (_, _) =>
                    {
                        timer.Stop();
                        player.Stop();
                    };
                    timer.Start();
                }
            }
            catch (System.Exception ex)
            {
                Obdenix.Common.Logging.Log.Error(ex);
            }
        });
    }
}
