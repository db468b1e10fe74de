/*
 * Base for replies that return a Result<TValue>, stored at key 1 after RequestID.
 */
using System.Text;
using System.Text.Json.Serialization;

using MessagePack;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public abstract class ResultResponseMessage<TValue> : ResponseMessage, IResultResponseMessage
    {
        #region Properties

        [Key(1)]
        [JsonPropertyName("r")]
        public Result<TValue> Result { get; set; }
        #endregion

        #region Constructors

        public ResultResponseMessage() : base()
        {
        }

        public ResultResponseMessage(ulong requestID, Result<TValue> result) : base(requestID)
        {
            Result = result;
        }
        #endregion

        #region IResultResponseMessage

        /// <summary>
        /// Exposes the typed result as a plain Result through IResultResponseMessage, so code such
        /// as the client's log writer can check for errors and warnings without knowing TValue. A
        /// null Result yields null.
        /// </summary>
        public Result GetResult()
        {
            return Result;            
        }
        #endregion

        #region PipeMessage

        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}Result: {Result.ToFormattedString(level)}");

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
}
