using System.ComponentModel.DataAnnotations;

namespace Obdenix.HUB.BLL.DTO.Request.ExternalApi
{
	/// <summary>
	/// Request with some inputs get an token
	/// </summary>
	public class BoxTokenRequest
	{

		/// <summary>
		/// Value of Box Id
		/// </summary>
		public int BoxId { get; set; }

		/// <summary>
		/// Value of user group key
		/// </summary>
		public string UserGroupKey { get; set; }
	}

	/// <summary>
	/// Request with some inputs to get an refresh token
	/// </summary>
	public class BoxRefreshTokenRequest
	{

		/// <summary>
		/// Value of Refresh Token
		/// </summary>
		public string RefreshToken { get; set; }
	}
}
