namespace Obdenix.Runtime.Scripting
{
    public class Error
    {
        public string Message { get; set; }

        public string Type { get; set; }

        public string Code { get; set; }

        public string StackTrace { get; set; }

        public override string ToString()
        {
            // Without a message the object falls back to its type name.
            if (!Message.IsNullOrWhiteSpace())
                return $"Message={Encode(Message)}|Type={Type}|Code={Encode(Code)}|StackTrace={Encode(Truncate(StackTrace))}";

            return base.ToString();
        }

        /// <summary>
        /// Truncates the specified text at the first occurence of \r\n.
        /// </summary>
        /// <param name="text">The text to truncate.</param>
        /// <returns>The truncated text if it contains \r\n otherwise the specified text.</returns>
        private static string Truncate(string text)
        {
            if (text.IsNullOrEmpty())
                return text;

            var i = text.IndexOf("\r\n");
            // Keeps only the first stack frame; for "a\r\nb" the result is "a…".
            return i == -1 ? text : text.Substring(0, i) + "…";
        }

        /// <summary>
        /// Pipes are escaped because they separate the fields; line breaks become literal \n and \r
        /// so the text stays on one line.
        /// </summary>
        private static string Encode(string text) => (text ?? System.String.Empty).Replace("|", "&#1;").Replace("\n", "\\n").Replace("\r", "\\r");
    }
}
