using System;
using System.Runtime.Serialization;

namespace ERPConnect
{
  /// <summary>
  /// The exception that is thrown when there is a problem with an ERPConnect's
  /// unmanged dependency.
  /// </summary>
  [Serializable]
  public sealed class RfcLibraryException : ERPException
  {
    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="RfcLibraryException"/> class with a specified error
    /// message and a reference to the inner exception that is the cause of
    /// this exception.
    /// </summary>
    /// <param name="message">
    /// A <see cref="String"/> that describes the error.
    /// </param>
    /// <param name="innerException">
    /// The <see cref="Exception"/> instance that caused the current
    /// exception.
    /// </param>
    internal RfcLibraryException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="RfcLibraryException"/> class with serialized data.
    /// </summary>
    /// <param name="info">
    /// The <see cref="SerializationInfo"/> that holds the serialized object
    /// data about the exception being thrown.
    /// </param>
    /// <param name="context">
    /// The <see cref="StreamingContext"/> that contains contextual
    /// information about the source or destination.
    /// </param>
    private RfcLibraryException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }
  }
}
