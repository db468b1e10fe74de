using System;

namespace ERPConnect
{
    /// <summary>
    /// What functions, tables and extractors need of a connection to an SAP system.
    /// </summary>
    public interface IR3Connection
    {
        bool IsOpen { get; }
        bool IsUnicode { get; }
        ClientProtocol Protocol { get; }
        SAPEncodingInfo SAPEncodingInfo { get; }
        string Language { get; }
        string LogDir { get; }
        bool Logging { get; }
        string PartnerRelease { get; }
        RFCFunction CreateFunction(string name);
        void Execute(RFCFunction function);
        void Close();
    }

    /// <summary>
    /// The RFC library behind an <see cref="R3Connection"/>: <see cref="NW.NwClient"/> or <see cref="Classic.ClassicClient"/>.
    /// </summary>
    internal interface IClient : IDisposable
    {
        void Connect(string connectionString);
        void Connect(bool loadBalancing, string ticket);
        string RetrieveTicket(bool loadBalancing);
        bool Ping();
        string MakeTid();
        void ConfirmTid(string tid);
        void Disconnect();
    }

    /// <summary>
    /// A function module with its parameters: a called <see cref="RFCFunction"/> or a <see cref="RFCCallbackFunction"/>.
    /// </summary>
    public interface IRFCFunction
    {
        string Name { get; }
        RFCParameterCollection Imports { get; }
        RFCParameterCollection Exports { get; }
        RFCTableCollection Tables { get; }
    }

    /// <summary>
    /// An object saved to and loaded from the XML form of <see cref="RFCFunction.SaveToXML()"/>.
    /// </summary>
    internal interface IXmlPersist
    {
        void Write(System.Xml.XmlWriter writer);
        void Read(System.Xml.XmlReader reader);
    }

    /// <summary>
    /// A value written to and read from the XML data (RFCTYPE_XMLDATA) form of SAP's RFC.
    /// </summary>
    internal interface IXmlValue
    {
        void Write(System.Xml.XmlWriter writer);
        void Read(SlimXmlReader reader);
    }

    /// <summary>
    /// A value written to and read from the binary container layout of the RFC library.
    /// </summary>
    internal interface IRfcSerializable
    {
        void Write(RfcWriter rfcWriter);
        void Write(RfcWriter rfcWriter, int position);
        void Read(RfcReader rfcReader);
        void Read(RfcReader rfcReader, int position);
    }

    /// <summary>
    /// Error in an XQL statement or in its execution.
    /// </summary>
    public class XQLException : ERPException
    {
        public XQLException() : base("XQL error") { }

        public XQLException(string message) : base(message) { }

        public XQLException(string message, Exception innerException) : base(message, innerException) { }

        public XQLException(string format, params object[] args)
            : base(string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args)) { }
    }
}
