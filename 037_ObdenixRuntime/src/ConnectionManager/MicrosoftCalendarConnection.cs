/*
 * A calendar connection that holds only an auth token, set to empty on construction, for other
 * code to read.
 */
namespace Obdenix.Runtime.ConnectionManager
{
    public class MicrosoftCalendarConnection : Connection
    {
        private string _authToken;
        public string AuthToken
        {
            get
            {
                return _authToken;
            }
            set
            {
                SetProperty(value, ref _authToken, nameof(AuthToken));
            }
        }

        public MicrosoftCalendarConnection() : base()
        {
            AuthToken = string.Empty;
        }
    }
}
