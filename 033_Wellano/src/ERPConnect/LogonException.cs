using System;
using System.Runtime.Serialization;

namespace ERPConnect
{
  /// <summary>
  /// This exception occurs, if the logon failed.
  /// </summary>
  [Serializable]
  public sealed class LogonException : ERPException
  {
    /// <summary>
    /// Initializes a new instance of the LogonException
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
    private LogonException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }

    ///<inheritdoc/>
    public override void GetObjectData(
      SerializationInfo info,
      StreamingContext context)
    {
      // No fields are added here, so the base class serializes everything.
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Initializes a new instance of the LogonException class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    internal LogonException(string message) : base(message)
    {
    }
  }
}
