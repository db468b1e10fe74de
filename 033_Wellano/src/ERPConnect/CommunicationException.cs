using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace ERPConnect
{
  /// <summary>
  /// This exception occurs, if there was a communication problem between the utilzed components.
  /// </summary>
  [Serializable()]
  public sealed class CommunicationException : ERPException
  {

    /// <summary>
    /// Initializes a new instance of the CommunicationException class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    ///
    internal CommunicationException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the CommunicationException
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
    private CommunicationException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }
  }
}
