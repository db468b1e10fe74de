namespace Obdenix.Designer.Core.Edge
{
    /// <summary>
    /// Stellt das Ergebnis eines Verbindungsversuchs des Obdenix EDGE dar.
    /// </summary>
    internal class ObdenixEdgeConnectionResult
    {
        /// <summary>
        /// Liefert einen Wert, der angibt ob erfolgreich die Verbindung hergestellt wurde.
        /// </summary>
        public bool IsSuccess { get; }

        /// <summary>
        /// Gibt den Inhalt dieses <see cref="T:Obdenix.Designer.Core.Edge.ObdenixEdgeConnectionResult" /> zurück.
        /// </summary>
        public object Content { get; }

        /// <summary>
        /// Initialisiert die Instanz von <see cref="T:Obdenix.Designer.Core.Edge.ObdenixEdgeConnectionResult" />,
        /// wenn die Verbindung zum Obdenix EDGE erfolgreich hergestellt werden konnte.
        /// </summary>
        /// <param name="description">Die Beschreibung.</param>
        public ObdenixEdgeConnectionResult(ObdenixEdgeDescription description)
        {
            // A null description yields a failed result whose Content is null.
            IsSuccess = description != null;
            // Content holds a description on success and a FailureContent or exception on failure;
            // callers must check the type.
            Content = description;
        }

        /// <summary>
        /// Initialisiert die Instanz.
        /// </summary>
        /// <param name="state">Der Zustand des Verbindungsversuchs.</param>
        /// <param name="message">Die anzuzeigende Nachricht.</param>
        public ObdenixEdgeConnectionResult(ObdenixDeviceStates state, string message)
        {
            IsSuccess = false;
            Content = new FailureContent(state, message);
        }

        /// <summary>
        /// Initialisiert die Instanz von <see cref="T:Obdenix.Designer.Core.Edge.ObdenixEdgeConnectionResult" />
        /// und stellt das Problem als Exception dar.
        /// </summary>
        /// <param name="exc">Die Ausnahme.</param>
        public ObdenixEdgeConnectionResult(System.Exception exc)
        {
            IsSuccess = false;
            Content = exc;
        }

        /// <summary>
        /// Failure detail used when the attempt ended in a known device state rather than an
        /// exception.
        /// </summary>
        internal class FailureContent
        {
            /// <summary>
            /// Ruft den Zustand des Verbindungsversuchs ab.
            /// </summary>
            public ObdenixDeviceStates State { get; }

            /// <summary>
            /// Ruft die Fehlermeldung ab.
            /// </summary>
            public string Message { get; }

            /// <summary>
            /// Initialsierit die Instanz.
            /// </summary>
            /// <param name="state">Der Zustand des Verbindungsversuchs.</param>
            /// <param name="message">Die Fehlermeldung.</param>
            public FailureContent(ObdenixDeviceStates state, string message)
            {
                State = state;
                Message = message;
            }
        }
    }
}
