using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Error details handed to Lua scripts, also serialisable as a single pipe-separated line.
    /// </summary>
    public class Error
    {
        public string? Message { get; set; }

        public string? Type { get; set; }

        public string? Code { get; set; }

        public string? StackTrace { get; set; }

        /// <summary>
        /// Encodes all labels and the values of <see cref="Message"/>, <see cref="Type"/>, <see cref="Code"/> and <see cref="StackTrace"/>
        /// into a string containing all pairs of labels and their values using the following format:
        /// "Message=Hello World!|Type=LUA|Code=|StackTrace="
        /// </summary>
        public override string ToString()
        {
            // Without a message only the type name is returned, so a blank message gives no
            // encoded form.
            if (Message.IsNotNullOrWhiteSpace())
            {
                // Type is written unencoded, so a pipe or line break in it would break the pair
                // format.
                return $"Message={Encode(Message)}" +
                       $"|Type={Type}" +
                       $"|Code={Encode(Code)}" +
                       $"|StackTrace={Encode(Truncate(StackTrace))}";
            }

            return base.ToString()!;
        }

        // Returns the first line of a string spanning multiple lines
        private static string? Truncate(string? text)
        {
            if (text.IsNullOrEmpty())
                return text;

            // Only CRLF breaks are detected; a text using bare LF is kept whole.
            int index = text.IndexOf("\r\n");
            return index == -1 ? text : text.Substring(0, index) + "…";
        }

        /// <summary>
        /// Pipes are replaced first so the separator never occurs inside a value; line breaks
        /// become literal \n and \r so the result stays on one line.
        /// </summary>
        private static string Encode(string? text) => (text ?? string.Empty).Replace("|", "&#1;").Replace("\n", @"\n").Replace("\r", @"\r");
    }

    /// <summary>
    /// Exposes only Type and Message of an Error to Lua.
    /// </summary>
    public class ErrorUserData : ComplexElementUserData<Error>
    {
        /// <summary>
        /// Gets the type of the error, e.g "XQL", "SAP", "HTTP", "LUA" or "SYS:OxxIoException"
        /// </summary>
        [MoonSharpVisible(true)]
        public string? Type => Value.Type;

        [MoonSharpVisible(true)]
        public string? Message => Value.Message;

        public ErrorUserData(Error value) : base(value) { }
    }
}
