/*
 * Exception carrying a message for failed file-management operations.
 */
namespace Obdenix.HUB.Web.Common.Exceptions;

public class FileManagementException : Exception
{
    public FileManagementException(string message) : base(message) { }
}
