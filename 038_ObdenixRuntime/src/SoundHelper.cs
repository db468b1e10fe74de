namespace Obdenix.Runtime
{
    public static class SoundHelper
    {
        /// <summary>
        /// A single shared player means that a new sound stops the previous one.
        /// </summary>
        private static System.Media.SoundPlayer _soundPlayer = new System.Media.SoundPlayer();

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
    }
}
