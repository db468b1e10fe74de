using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace ERPConnect
{

  #region ABAPProgramException

  /// <summary>
  ///   This exception occurs in the ABAP program.
  /// </summary>
  [Serializable]
  public class ABAPProgramException : ERPException
  {
    /// <summary>
    /// Initializes a new instance of the ABAPProgramException class with a specified error message and the ABAP exception that caused it.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="abapException">The ABAP exception that caused this error.</param>
    public ABAPProgramException(string message, string abapException)
      : base(message, abapException)
    {
    }

    /// <summary>
    /// ABAPRuntimeException an already existent RFCException
    /// </summary>
    /// <param name="innerException">already existent RFCException containing all information</param>
    internal ABAPProgramException(
      string message,
      ABAPProgramException innerException)
      : base(message, innerException, innerException.ABAPException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ABAPProgramException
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
    protected ABAPProgramException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }
  }

  #endregion

  #region NotAuthorizedException

  /// <summary>
  /// This exception occurs, if you need another authority for calling this function.
  /// </summary>
  [Serializable]
  public sealed class NotAuthorizedException : ABAPProgramException
  {
    /// <summary>
    /// NotAuthorizedException an already existent RFCException
    /// </summary>
    /// <param name="innerException">already existent RFCException containing all information</param>
    public NotAuthorizedException(
      string message,
      ABAPProgramException innerException)
      : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ABAPRuntimeException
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
    private NotAuthorizedException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }
  }

  #endregion

  #region NoAuthorityException

  /// <summary>
  /// This exception occurs, if you need another authority for executing in R/3.
  /// </summary>
  [Serializable]
  public sealed class NoAuthorityException : ABAPRuntimeException
  {
    /// <summary>
    /// Initializes a new instance of the ABAPRuntimeException class.
    /// </summary>
    internal NoAuthorityException(ABAPRuntimeException innerException)
      : base(innerException.Description, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ABAPRuntimeException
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
    private NoAuthorityException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }
  }

  #endregion
}
