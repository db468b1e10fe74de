/*
 * Username and password authentication that passes both values to AuthHelper to obtain an
 * authenticated HttpClient, and reloads them from XML after the base class has read its own
 * elements.
 */
using System.Net.Http;
using System.Xml.Linq;
using Newtonsoft.Json;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime
{
	public class WebAuthAbas : TokenBasedWebAuth
	{
		public string UserName { get; set; }

		[JsonConverter(typeof(PasswordJsonConverter))]
		public string Password { get; set; }

		public override async System.Threading.Tasks.Task<HttpClient> GetAuthenticatedHttpClient(System.Uri uri)
		{
			return await AuthHelper.GetAbasAuthenticatedHttpClientAsync(uri, UserName, Password);
		}

		/// <summary>
		/// Deserializes the authentication from XML according to Obdenix.Runtime.WebAuth.ToXml(XElement)
		/// </summary>
		/// <param name="element">Element to read the xml data from.</param>
		public override void FromXml(XElement element)
		{
			base.FromXml(element);

			// Child elements are matched by local name with an ordinal, case-sensitive comparison;
			// unrecognised elements are skipped, and a repeated element overwrites the earlier
			// value.
			foreach (XElement childElement in element.Elements())
			{
				if (childElement.Name.LocalName.Equals(nameof(UserName), System.StringComparison.Ordinal))
				{
					UserName = childElement?.Value ?? System.String.Empty;
				}
				else if (childElement.Name.LocalName.Equals(nameof(Password), System.StringComparison.Ordinal))
				{
					var encryptedPassword = childElement?.Value ?? System.String.Empty;

					// The stored password is decrypted when possible; if decryption fails, the raw
					// element text is kept as the password.
					if (CryptoHelper.TryDecryptText(encryptedPassword, out string password))
					{
						Password = password;
					}
					else Password = encryptedPassword;
				}
			}
		}
	}
}
