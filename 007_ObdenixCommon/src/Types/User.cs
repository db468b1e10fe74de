/*
 * A user account that acts as its own IPrincipal and IIdentity. Each constructor except the
 * parameterless one checks its required inputs and assigns a new GUID Id.
 */
using Newtonsoft.Json;
using System;
using System.Security.Principal;

namespace Obdenix.Common.Types
{
	public partial class User : IPrincipal, IIdentity
	{
		public User(string username, string passwordHash, string roleId)
		{
			username.ThrowIfNullOrEmpty("username");
			passwordHash.ThrowIfNullOrEmpty("passwordHash");
			roleId.ThrowIfNullOrEmpty("roleId");

			this.Id = Guid.NewGuid().ToString();
			this.Username = username;
			this.PasswordHash = passwordHash;
			this.RoleId = roleId;
		}

		public User(string username)
		{
			username.ThrowIfNullOrEmpty("username");

			this.Id = Guid.NewGuid().ToString();
			this.Username = username;
		}

		/// <summary>
		/// Copies the username, password hash and role ID, but not RoleName, under a new Id, so the
		/// copy is a separate account.
		/// </summary>
		public User(User template)
		{
			template.ThrowIfNull("template");

			this.Id = Guid.NewGuid().ToString();
			this.Username = template.Username;
			this.PasswordHash = template.PasswordHash;
			this.RoleId = template.RoleId;
		}

		/// <summary>
		/// Sets nothing and leaves every property null.
		/// </summary>
		public User()
		{
		}

		public string Id { get; set; }

		public string Username { get; set; }

		public string PasswordHash { get; set; }

		public string RoleId { get; set; }

		public string RoleName { get; set; }

		[JsonIgnore]
		public IIdentity Identity
		{
			get { return this; }
		}

		[JsonIgnore]
		public string AuthenticationType
		{
			get { return "Basic"; }
		}

		/// <summary>
		/// Is true for every instance, whatever its password hash; like the other identity members,
		/// it is left out of JSON.
		/// </summary>
		[JsonIgnore]
		public bool IsAuthenticated
		{
			get { return true; }
		}

		[JsonIgnore]
		public string Name
		{
			get { return this.Username; }
		}
	}
}
