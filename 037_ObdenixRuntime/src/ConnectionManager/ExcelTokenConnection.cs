/*
 * An Excel connection for token-based sources that adds a refresh token, which is written to JSON
 * through PasswordJsonConverter.
 */
using Obdenix.Runtime.Json;


using Newtonsoft.Json;

namespace Obdenix.Runtime.ConnectionManager
{
    public class ExcelTokenConnection : ExcelConnection
    {
        private string _refreshToken;
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string RefreshToken
        {
            get { return _refreshToken; }
            set { SetProperty(value, ref _refreshToken, nameof(RefreshToken)); }
        }

        /// <summary>
        /// Without an argument, the source type defaults to File.
        /// </summary>
        public ExcelTokenConnection() : this(FileSourceType.File)
        {
        }

        public ExcelTokenConnection(FileSourceType fileSourceType) : base(fileSourceType)
        {
        }
    }
}
