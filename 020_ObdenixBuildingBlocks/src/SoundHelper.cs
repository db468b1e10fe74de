using System;
using System.IO;
using System.Media;
using System.Reflection;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Plays the sounds that are used by blocks.
    /// </summary>
    public static class SoundHelper
    {
        #region Properties

        // Ensures the content of a Stream remaints available, because SoundPlayer does NOT copy the data.
        private static Stream _deleteStream;
        /// <summary>
        /// Each sound's resource stream is opened once on first use and kept open for the life of
        /// the process.
        /// </summary>
        private static Stream _connectStream;
        private static Stream _disconnectStream;
        /// <summary>
        /// One shared player, so starting a sound stops the one still playing.
        /// </summary>
        private static SoundPlayer _soundPlayer = new SoundPlayer();

        #endregion
        #region Methods

        public static void PlayDeleteSound()
        {
            SetStream(SoundTypes.Delete, ref _deleteStream);
            PlaySound(_deleteStream);
        }

        public static void PlayConnectSound()
        {
            SetStream(SoundTypes.Connect, ref _connectStream);
            PlaySound(_connectStream);
        }

        public static void PlayDisconnectSound()
        {
            SetStream(SoundTypes.Disconnect, ref _disconnectStream);
            PlaySound(_disconnectStream);
        }

        #region Generic playback logic

        public static void PlaySound(Stream stream)
        {
            try
            {
                if (stream != null)
                {
                    // Rewind, because the previous Load read the cached stream to its end.
                    stream.Position = 0;
                    _soundPlayer.Stream = stream;
                    _soundPlayer.Load();
                    _soundPlayer.Play();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Opens the resource fresh on every call instead of using the cached streams.
        /// </summary>
        public static void PlaySound(SoundTypes type)
        {
            try
            {
                // As we don't use Stream here but only directly bind the Stream,
                // it's okay to use "using" that closes the Stream immediately!
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("Obdenix.BuildingBlocks.Resources.Media.{0}.wav", type)))
                {
                    _soundPlayer.Stream = stream;
                    _soundPlayer.Load();
                    _soundPlayer.Play();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        // The Load method waits until completion before allowing further execution,
        // and the Play method returns control back to the caller while a wav file
        // is playing in a separate thread.

        public enum SoundTypes
        {
            Delete,
            Connect,
            Disconnect
        }
        
        private static void SetStream(SoundTypes type, ref Stream stream)
        {
            if (stream == null)
            {
                // GetManifestResourceStream returns null when the resource is missing; PlaySound
                // then does nothing.
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("Obdenix.BuildingBlocks.Resources.Media.{0}.wav", type));
            }
        }

        #endregion

        #endregion
    }
}
