using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ERPConnect
{
  /// <summary>
  /// This is the base exception for all ERPConnect exceptions
  /// </summary>
  [Serializable()]
  public class ERPException : System.Exception
  {
    /// <summary>
    /// Initializes a new instance of the ERPException class.
    /// </summary>
    public ERPException() : base() { }

    /// <summary>
    /// Occurs if an error happens within ERPConnect
    /// </summary>
    /// <param name="message">Message of the exception</param>
    /// <param name="AbapException">The Abap exception that caused this error</param>
    public ERPException(string message, string AbapException) : base(message)
    {
      ABAPException = AbapException;
    }

    /// <summary>
    /// Occurs if an error occures within ERPConnect
    /// </summary>
    /// <param name="message" >Message of the exception.</param>
    /// <param name="InnerException" >Inner (original) exception.</param>
    public ERPException(string message, Exception InnerException)
      : base(message, InnerException) { }

    /// <summary>
    /// Occurs if an error occures within ERPConnect and a ABAP exception has been raised
    /// </summary>
    /// <param name="message" >Message of the exception.</param>
    /// <param name="InnerException" >Inner (original) exception.</param>
    /// <param name="AbapException" >Abap exception.</param>
    public ERPException(string message, Exception InnerException, string AbapException)
      : base(message, InnerException)
    {
      ABAPException = AbapException;
    }

    /// <summary>
    /// Occurs if an error occures within ERPConnect
    /// </summary>
    /// <param name="message" >Message of the exception.</param>
    public ERPException(string message) :
      base(message) { }

    /// <summary>
    /// Initializes a new instance of the RFCException class with serialized data.
    /// </summary>
    /// <param name="info">
    /// The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.
    /// </param>
    /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about
    /// the source or destination.</param>
    /// <exception cref="System.ArgumentNullException">
    ///	The class name is null or <see cref="System.Exception.HResult"/>
    /// is zero (0).
    /// </exception>
    /// <exception cref="System.Runtime.Serialization.SerializationException">
    /// The class name is null or <see cref="System.Exception.HResult"/>
    /// is zero (0).
    /// </exception>
    protected ERPException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
      // This must use the same key, "AbapException", that GetObjectData writes.
      ABAPException = info.GetString("AbapException");
    }

    ///<inheritdoc/>
    [System.Security.SecurityCritical]
    public override void GetObjectData(
      SerializationInfo info,
      StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("AbapException", ABAPException, typeof(string));
    }

    /// <summary>
    /// The Abap exception that caused this error
    /// </summary>
    public string ABAPException
    {
      get { return abapException; }
      set { abapException = value; }
    }
    /// <summary>
    /// Starts out empty, not null, but the setter accepts null.
    /// </summary>
    private string abapException = string.Empty;
  }
}
