using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class VideoMock : FrameworkElementMock
    {
        /// <summary>
        /// Starts the video played in the Video control
        /// </summary>
        [MockMethodSnippet("Loc _General_Start", "Loc VideoMock_StartsTheVideo_")]
        public void Start()
        {
        }

        /// <summary>
        /// Pauses the video played in the Video control
        /// </summary>
        [MockMethodSnippet("Loc VideoMock_Pause", "Loc VideoMock_PausesTheVideo_")]
        public void Pause()
        {
        }

        /// <summary>
        /// Stops the video played in the Video control and starts it again
        /// </summary>
        [MockMethodSnippet("Loc _General_Restart", "LM_RestartDesc")]
        public void Restart()
        {
        }

        /// <summary>
        /// Reloads the video of the Obdenix Video player
        /// </summary>
        [MockMethodSnippet("Loc _General_Refresh", "LM_RefreshDesc")]
        public void Refresh()
        {

        }

        /// <summary>
        /// SendAsMail, SendAsMailInBody and StoreInHub have no snippet attribute, so the editor
        /// offers no snippet for them.
        /// </summary>
        public void SendAsMail()
        {
        }

        public void SendAsMailInBody()
        {
        }

        public void StoreInHub()
        {
        }

        /// <summary>
        /// Saves screenshot to OneDrive
        /// </summary>
        public void SaveScreenshotToOneDrive()
        {
        }

        /// <summary>
        /// Saves screenshot to SharePoint
        /// </summary>
        public void SaveScreenshotToSharePoint()
        {
        }

        /// <summary>
        /// Always returns an empty string; only the signature matters to the editor.
        /// </summary>
        public string To64Image()
        {
            return string.Empty;
        }

        /// <summary>
        /// Whether the video is played on a loop. Only possible when the video is longer than 3 seconds
        /// </summary>
        [MockDisplay("Loc _General_Loop")]
        public bool Loop { get; set; }

        /// <summary>
        /// Sets the source of the Video control - can be a URL or the name of a video placed in the design folder
        /// </summary>        
        [MockDisplay("Loc _General_Source")]
        public string Source { get; set; }

        /// <summary>
        /// Mute is labelled through MockDisplay like Loop and Source.
        /// </summary>
        [MockDisplay("Loc _General_Mute")]
        public bool Mute { get; set; }
    }
}
