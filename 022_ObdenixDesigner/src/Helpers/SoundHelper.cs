/*
 * Plays a named wav sound from embedded resources through one shared SoundPlayer, and logs any
 * failure instead of throwing it.
 */
using System;
using System.Media;
using Obdenix.Common.Logging;
using Obdenix.Common;

namespace Obdenix.Designer.Helpers;

public static class SoundHelper
{
    /// <summary>
    /// Every call reuses this player and replaces its stream.
    /// </summary>
    private static SoundPlayer _soundPlayer = new SoundPlayer();

    public static void PlaySound(string soundName)
    {
        try
        {
            // Sounds are embedded wav resources in the assembly that holds CryptoBase, looked up by
            // name.
            using var stream = typeof(CryptoBase).Assembly.GetManifestResourceStream($"Obdenix.Common.Sounds.{soundName}.wav");
            // A missing resource gives a null stream; throwing here sends it to the same log call
            // as load or play errors.
            _soundPlayer.Stream = stream ?? throw new ArgumentException($"Sound with name '{soundName}' is not available.");
            _soundPlayer.Load();
            _soundPlayer.Play();
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
    }
}
