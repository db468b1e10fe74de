/*
 * Basic header authentication whose header value is derived from the credentials unless a
 * Parameter has been set explicitly.
 */
using System.Text;
using Newtonsoft.Json;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime
{
	public class WebAuthBasic : HeaderBasedWebAuth
	{
		public string UserName { get; set; }

		[JsonConverter(typeof(PasswordJsonConverter))]
		public string Password { get; set; }

		public override string Parameter
		{
			get
			{
				if (string.IsNullOrEmpty(base.Parameter))
				{
					// Recomputed on every read, so later credential changes apply; for example,
					// user "a" and password "b" give Base64 of "a:b", which is "YTpi".
					return System.Convert.ToBase64String(
						Encoding.UTF8.GetBytes(UserName + ":" + Password));
				}
				else
				{
					return base.Parameter;
				}
			}
			set => base.Parameter = value;
		}

		public WebAuthBasic()
		{
			Scheme = "Basic";
		}
	}
}
