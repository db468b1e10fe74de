/*
 * Internal exception for user management errors, carrying a message and optionally the exception
 * that caused it.
 */
using System;

namespace Obdenix.WebServer.Services.UserManagement;

[Serializable]
internal class UserManagementException : Exception
{
	public UserManagementException(string message) : base(message)
	{
	}

	public UserManagementException(string message, Exception innerException) : base(message, innerException)
	{
	}
}
