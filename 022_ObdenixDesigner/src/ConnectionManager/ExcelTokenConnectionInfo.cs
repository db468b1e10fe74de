/*
 * An Excel connection whose only extra state is a refresh token;
 * ExcelConnectionInfo.CreateFromFileSourceType returns it for the file and shared cloud sources.
 */
using Obdenix.Designer.Json;
using Obdenix.Designer.ConnectionManager;
using Newtonsoft.Json;

using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.ConnectionManager
{
    internal class ExcelTokenConnectionInfo : ExcelConnectionInfo
    {
        private string _refreshToken;
        /// <summary>
        /// Newtonsoft.Json reads and writes this value through PasswordJsonConverter.
        /// </summary>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string RefreshToken 
        {
            get => _refreshToken;
            set => SetProperty(value, ref _refreshToken);
        }

        public ExcelTokenConnectionInfo() : base()
        {
        }

        public ExcelTokenConnectionInfo(FileSourceType fileSourceType) : base(fileSourceType)
        {
        }

        public ExcelTokenConnectionInfo(string token, FileSourceType fileSourceType) : base(fileSourceType)
        {
            RefreshToken = token;
        }

        protected override object CloneOverride()
        {
            return new ExcelTokenConnectionInfo();
        }

        /// <summary>
        /// Copies the token first, then hands the clone to ExcelConnectionInfo.CloneProperties,
        /// which copies the source type, name and identifier.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ExcelTokenConnectionInfo>(c =>
            {
                c.RefreshToken = RefreshToken;
            }));
        }
    }
}
