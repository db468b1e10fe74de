using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime
{
	public class WebAuthOAuth : HeaderBasedWebAuth
	{
		/// <summary>
		/// Buffer before Access Token expires. Set here to 3 minutes.
		/// </summary>
		private const int AccessTokenValidationBuffer = 180;

		public string TokenType
		{
			get => Scheme;
			set => Scheme = value;
		}

		[JsonConverter(typeof(PasswordJsonConverter))]
		public string AccessToken
		{
			get => Parameter;
			set => Parameter = value;
		}

		/// <summary>
		/// Represents the number of seconds before the access token expires.
		/// </summary>
		public int ExpiresIn { get; set; }

		/// <summary>
		/// Point in time at which the access token expires.
		/// </summary>
		public DateTime Expires { get; set; }

		[JsonConverter(typeof(PasswordJsonConverter))]
		public string RefreshToken { get; set; }

		public OAuthServerInformation ServerInformation { get; set; }

		public WebAuthOAuth()
		{
			TokenType = "Bearer";
			AccessToken = null;
			Expires = DateTime.MinValue;
			ExpiresIn = 0;
			RefreshToken = null;

			ServerInformation = new OAuthServerInformation();
		}

		/// <summary>
		/// Deserializes the authentication from XML according to Obdenix.Runtime.WebAuth.ToXml&lt;T&gt;()
		/// </summary>
		/// <param name="element">Element to read the xml data from.</param>
		public override void FromXml(XElement element)
		{
			base.FromXml(element);

			foreach (XElement childElement in element.Elements())
			{
				if (childElement.Name.LocalName.Equals(nameof(Expires), StringComparison.InvariantCulture))
				{
					var timestamp = childElement?.Value ?? string.Empty;
					if (!string.IsNullOrEmpty(timestamp))
					{
						var unixTimestamp = long.Parse(timestamp, System.Globalization.CultureInfo.InvariantCulture);
						Expires = DateTimeOffset.FromUnixTimeSeconds(unixTimestamp).DateTime.ToLocalTime();
					}
				}
				else if (childElement.Name.LocalName.Equals(nameof(RefreshToken), StringComparison.InvariantCulture))
				{
					var refreshToken = childElement?.Value ?? string.Empty;
					RefreshToken = CryptoHelper.TryDecryptText(refreshToken, out string decrypted) ? decrypted : refreshToken;
				}
				else if (childElement.Name.LocalName.Equals("AccessTokenUri", StringComparison.InvariantCulture))
				{
					ServerInformation.AccessTokenUriString = childElement?.Value ?? string.Empty;
				}
				else if (childElement.Name.LocalName.Equals(nameof(ServerInformation.GrantType), StringComparison.InvariantCulture))
				{
					ServerInformation.GrantType = int.Parse(childElement?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (childElement.Name.LocalName.Equals(nameof(ServerInformation.Scope), StringComparison.InvariantCulture))
				{
					ServerInformation.Scope = childElement?.Value ?? string.Empty;
				}
				else if (childElement.Name.LocalName.Equals(nameof(ServerInformation.ClientId), StringComparison.InvariantCulture))
				{
					ServerInformation.ClientId = childElement?.Value ?? string.Empty;
				}
				else if (childElement.Name.LocalName.Equals(nameof(ServerInformation.ClientSecret), StringComparison.InvariantCulture))
				{
					ServerInformation.ClientSecret = childElement?.Value ?? string.Empty;
				}
				else if (childElement.Name.LocalName.Equals(nameof(ServerInformation.AccessType), StringComparison.InvariantCulture))
				{
					ServerInformation.AccessType = childElement?.Value ?? string.Empty;
				}
			}
		}

		/// <summary>
		/// Updates the current authentication values with new supplied data.
		/// </summary>
		/// <param name="newValues">Authentication data to update with.</param>
		public void Update(WebAuthOAuth newValues)
		{
			AccessToken = !string.IsNullOrEmpty(newValues.AccessToken) ? newValues.AccessToken : AccessToken;
			TokenType = !string.IsNullOrEmpty(newValues.TokenType) ? newValues.TokenType : string.Empty;
			ExpiresIn = newValues.ExpiresIn;
			Expires = newValues.Expires;
			RefreshToken = !string.IsNullOrEmpty(newValues.RefreshToken) ? newValues.RefreshToken : RefreshToken;
		}

		/// <summary>
		/// Creates a <seealso cref="WebAuthOAuth"/> from the supplied JSON web token data.
		/// </summary>
		/// <param name="jsonTok">JSON web token data received from the OAuth server.</param>
		public void FromJsonToken(OAuthJsonToken jsonTok)
		{
			AccessToken = !string.IsNullOrEmpty(jsonTok.AccessToken) ? jsonTok.AccessToken : string.Empty;
			RefreshToken = !string.IsNullOrEmpty(jsonTok.RefreshToken) ? jsonTok.RefreshToken : string.Empty;
			TokenType = !string.IsNullOrEmpty(jsonTok.TokenType) ? jsonTok.TokenType : string.Empty;
			ExpiresIn = jsonTok.ExpiresIn;
			Expires = jsonTok.Expires;
		}

		/// <summary>
		/// Check if current access token is not expired by using <see cref="WebAuthOAuth.AccessTokenValidationBuffer"/>.
		/// </summary>
		/// <returns>true if token is valid by checking against <see cref="WebAuthOAuth.AccessTokenValidationBuffer"/>. false if the token could be expire soon.</returns>
		public bool AccessTokenNotNullAndValid()
		{
			var compareSeconds = ExpiresIn / 2 < AccessTokenValidationBuffer ? ExpiresIn / 2 : AccessTokenValidationBuffer;

			return !string.IsNullOrEmpty(AccessToken) && (ExpiresIn == 0 || DateTime.Compare(DateTime.Now.AddSeconds(compareSeconds), Expires) < 0);
		}
	}
}
