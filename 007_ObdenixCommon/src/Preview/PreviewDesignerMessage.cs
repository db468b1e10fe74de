namespace Obdenix.Common.Preview
{
    /// <summary>
    /// Message with the Designer from the preview.
    /// </summary>
    public class PreviewDesignerMessage
    {
        /// <summary>
        /// Request for a session analysis. See <see cref="Session.Analyser.SessionAnalyser"/>.
        /// </summary>
        public const string AnalyseSession = "AnalyseSession";

        /// <summary>
        /// Kind of message corresponding to the property type. Each kind of news is directly
        /// connected to its kind of response. Therefore, the message to request an action and
        /// respond to the request cannot differ. For more details, see the code documentations.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// File name to link from the preview of a PSV file.
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Freely determinable additional information.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Selected session category for analysis. The names correspond to division names in
        /// SessionStrings.resx. For more details, see <see cref="Designer.Panels.SessionView"/>
        /// and <see cref="Session.Analyser.SessionAnalyser"/>.
        /// </summary>
        public string Filter { get; set; }
    }
}
