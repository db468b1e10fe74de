using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace ERPConnect
{
  /// <summary>
  /// A Runtime exception occured in the ABAP processing
  /// </summary>
  [Serializable]
  public class ABAPRuntimeException : ERPException
  {
    /// <summary>
    /// Gets the detailed description of the exception
    /// </summary>
    public string Description { get; private set; }

    /// <summary>
    /// Initializes a new instance of the ABAPRuntimeException class.
    /// </summary>
    /// <param name="message">ABAP Runtime Exceptions message</param>
    /// <param name="description">Long description text of the Runtime Exception</param>
    internal ABAPRuntimeException(
      string message,
      string abapException,
      string description)
      : base(message, abapException)
    {
      Description = description;
    }

    internal ABAPRuntimeException(
      string message,
      ABAPRuntimeException innerException) :
        base(message, innerException, innerException.ABAPException)
    {
      // The description is copied from the inner exception, so a wrapping exception still exposes
      // it.
      Description = innerException.Description;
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
    protected ABAPRuntimeException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
      // The Description key must match the one written in GetObjectData, or deserialization
      // throws.
      Description = info.GetString("Description");
    }

    ///<inheritdoc/>
    public override void GetObjectData(
      SerializationInfo info,
      StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("Description", Description, typeof(string));
    }
  }
}
