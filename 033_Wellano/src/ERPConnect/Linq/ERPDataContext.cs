using System;
using System.IO;

namespace ERPConnect.Linq
{
	/// <summary>
	/// The connection and log that the <see cref="ERPTable{TEntity}"/> queries of one context share.
	/// </summary>
	public class ERPDataContext
	{
		public ERPDataContext(R3Connection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public R3Connection Connection { get; }

		public TextWriter Log { get; set; }

		/// <summary>Closes the connection after each query.</summary>
		public bool AutoCloseConnection { get; set; }

		public ERPTable<TEntity> GetTable<TEntity>() => new ERPTable<TEntity>(this);
	}

	/// <summary>Names the SAP table an entity class is read from, and the function that reads it.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ERPTableAttribute : Attribute
	{
		public string Name { get; set; }

		public string CustomFunctionName { get; set; }
	}

	/// <summary>Names the SAP field a property is read from.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ERPColumnAttribute : Attribute
	{
		public string Name { get; set; }
	}
}
