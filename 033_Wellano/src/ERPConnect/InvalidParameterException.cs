using System;
using System.Runtime.Serialization;

namespace ERPConnect
{
  /// <summary>
  /// This exception occurs, if a parameter is invalid.
  /// </summary>
  [Serializable]
  public sealed class InvalidParameterException : ERPException
  {
    /// <summary>
    /// Initializes a new instance of the InvalidParameterException class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    internal InvalidParameterException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the InvalidParameterException
    /// class with serialized data.
    /// </summary>
    /// <param name="info">
    /// The <see cref="SerializationInfo"/> that holds the serialized
    /// object data about the exception being thrown.
    /// </param>
    /// <param name="context">
    /// The <see cref="StreamingContext"/> that contains contextual
    /// information about the source or destination.
    /// </param>
    private InvalidParameterException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }
  }
}
