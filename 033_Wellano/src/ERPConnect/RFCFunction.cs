/*
 * Holds a remote function's name and its import, export, changing and table collections, and runs
 * it over the connection's protocol. RetrieveMetadata fills the collections from the rows that
 * RFC_GET_FUNCTION_INTERFACE returns, going through the R3Connection cache when the connection is
 * one. The Execute overloads check the connection and hand off to ExecuteImplementation, which
 * picks the classic or NW client. The same four collections are written to and read back from XML,
 * and WriteLog uses that writing for before and after snapshots.
 */
using Wellano.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using System.Text;
using System.Xml;
using ERPConnect.Classic;
using ERPConnect.NW;

namespace ERPConnect
{
  public class RFCFunction : IXmlPersist, IRFCFunction
  {
    private string name;

    /// <summary>
    /// A function name consists only of letters, numbers, slashes and underscores
    /// by definition. It foremost consists of uppercase letters. That's why we trim
    /// white space and convert it to upper-invariant.
    /// </summary>
    public string Name
    {
      get { return name; }
      set
      {
        // Null or empty becomes String.Empty; otherwise " bapi_x " becomes "BAPI_X".
        // IXmlPersist.Read assigns the field directly and skips this normalization.
        name = String.IsNullOrEmpty(value)
          ? String.Empty
          : value.Trim().ToUpperInvariant();
      }
    }

    public IR3Connection Connection { get; set; }

    public RFCParameterCollection Imports { get; private set; }

    public RFCParameterCollection Exports { get; private set; }

    public RFCParameterCollection Changings { get; private set; }

    public RFCTableCollection Tables { get; private set; }

    public IList<RFCCallbackFunction> CallbackFunctions { get; } = new List<RFCCallbackFunction>();

    public RFCFunction(string functionName)
    {
      Name = functionName;
      Imports = new RFCParameterCollection();
      Exports = new RFCParameterCollection();
      Changings = new RFCParameterCollection();
      Tables = new RFCTableCollection();
    }

    public RFCFunction(IR3Connection connection, string functionName)
      : this(functionName)
    {
      Connection = connection;
    }

    /// <summary>
    /// Builds the metadata function by hand, since it cannot look up its own interface. The flag
    /// picks column widths: 60-character names for Unicode, 30 otherwise.
    /// </summary>
    internal static RFCFunction NewRfcGetFunctionInterface(bool isUnicode)
    {
      RFCFunction rfcFunction = new RFCFunction("RFC_GET_FUNCTION_INTERFACE");

      int functionNameLength;
      RFCTableColumnCollection tableColumns;
      if (isUnicode)
      {
        functionNameLength = 60;
        //PARAMCLASS  char(2)
        //PARAMETER   char(60)
        //TABNAME     char(60)
        //FIELDNAME   char(60)
        //EXID        char(2)
        //INTLENGTH   int4
        //DECIMALS    int4
        tableColumns =
          new RFCTableColumnCollection
          {
            { "PARAMCLASS", 2, 0, RFCTYPE.CHAR, 0 },
            { "PARAMETER", 60, 0, RFCTYPE.CHAR, 2 },
            { "TABNAME", 60, 0, RFCTYPE.CHAR, 62 },
            { "FIELDNAME", 60, 0, RFCTYPE.CHAR, 122 },
            { "EXID", 2, 0, RFCTYPE.CHAR, 182 },
            { "INTLENGTH", 4, 0, RFCTYPE.INT, 192 },
            { "DECIMALS", 4, 0, RFCTYPE.INT, 196 }
          };
        tableColumns.RowLength = 200;
      }
      else
      {
        functionNameLength = 30;
        tableColumns =
          new RFCTableColumnCollection
          {
            { "PARAMCLASS", 1, 0, RFCTYPE.CHAR, 0 },
            { "PARAMETER", 30, 0, RFCTYPE.CHAR, 1 },
            { "TABNAME", 30, 0, RFCTYPE.CHAR, 31 },
            { "FIELDNAME", 30, 0, RFCTYPE.CHAR, 61 },
            { "EXID", 1, 0, RFCTYPE.CHAR, 91 },
            { "INTLENGTH", 4, 0, RFCTYPE.INT, 100 },
            { "DECIMALS", 4, 0, RFCTYPE.INT, 104 }
          };
        tableColumns.RowLength = 108;
      }
      // FUNCNAME goes into Exports, and RetrieveMetadata sets it to the name being looked up.
      rfcFunction.Exports.Add("FUNCNAME", RFCTYPE.CHAR, functionNameLength);
      rfcFunction.Tables.Add(new RFCTable("PARAMS", tableColumns));

      return rfcFunction;
    }

    /// <summary>
    /// Retrieves the datatypes and parameter definition
    /// </summary>
    protected void RetrieveMetadata()
    {
      IR3Connection connection = Connection;
      R3Connection r3Connection = connection as R3Connection;
      // Only an R3Connection has a cache. The lock is held across the lookup, the remote call and
      // the save, so concurrent lookups on that connection run one after another. Any other
      // IR3Connection always fetches the metadata remotely.
      r3Connection?.LockCache();
      try
      {
        // On a cache hit the collections are filled and the method returns; the finally block
        // still releases the lock.
        if (r3Connection?.TryLoadFromCache(this) ?? false) { return; }

        var parameterListFunction =
          NewRfcGetFunctionInterface(connection.SAPEncodingInfo.TwoBytesPerCharacter);
        parameterListFunction.Exports["FUNCNAME"].ParamValue = name;
        parameterListFunction.Connection = connection;
        connection.Execute(parameterListFunction);
        RFCStructureCollection parameters = parameterListFunction.Tables["PARAMS"].Rows;

        int parameterCount = parameters.Count;
        RFCParameterCollection imports = Imports;
        RFCParameterCollection exports = Exports;
        RFCParameterCollection changings = Changings;
        RFCTableCollection tables = Tables;
        for (int i = 0; i < parameterCount; i++)
        {
          string paamClass = (string)parameters[i, "PARAMCLASS"];
          // Rows of class X add nothing to any collection.
          if (paamClass.Equals("X", StringComparison.Ordinal)) { continue; }
          if (paamClass.Equals("T", StringComparison.Ordinal))
          {
            var table = RFCTable.CreateFromDataDictionary(parameters[i], connection);
            Tables.Add(table);
            continue;
          }

          var parameter = RFCParameter.CreateFromDataDictionary(parameters[i], connection);
          if (paamClass.Equals("I", StringComparison.Ordinal))
          {
            parameter.IsSupplied = parameter.IsStructure() || parameter.IsTable();
            exports.Add(parameter);
          }
          else if (paamClass.Equals("E", StringComparison.Ordinal))
          {
            imports.Add(parameter);
          }
          else if (paamClass.Equals("C", StringComparison.Ordinal))
          {
            changings.Add(parameter);
          }
        }
        // Reached only when the remote call and every row succeeded, so a failure leaves the cache
        // untouched.
        r3Connection?.SaveToCache(this);
      }
      finally
      {
        r3Connection?.UnlockCache();
      }
    }

    /// <summary>
    /// Checks the arguments before any remote call. The collections start empty because the
    /// function is new, and RetrieveMetadata only appends to them.
    /// </summary>
    internal static RFCFunction CreateFromDataDictionary(
      IR3Connection connection,
      string name)
    {
      if (connection == null) { throw new ArgumentNullException(nameof(connection)); }
      if (String.IsNullOrEmpty(name)) { throw new ArgumentException("cannot be null or empty", nameof(name)); }

      name = StringHelper.TrimEndSpace(name).ToUpperInvariant();
      RFCFunction function = new RFCFunction(connection, name);
      function.RetrieveMetadata();

      return function;
    }

    /// <summary>
    /// A protocol value other than these two falls through and does nothing. The classic path
    /// receives no queue.
    /// </summary>
    private void ExecuteImplementation(string tid, string queue)
    {
      IR3Connection connection = Connection;
      try
      {
        switch (connection.Protocol)
        {
          case ClientProtocol.Classic: new ClassicClientFunction(this).Execute(tid); break;
          case ClientProtocol.NWRFC:
            using (var nw = NwClientFunction.New(this))
              nw.Execute(tid, queue);
            break;
        }
      }
      catch (ABAPProgramException) { throw; }
      catch (Exception) { connection.Close(); throw; }
    }

    /// <summary>
    /// Queued call: it needs both tid and queue, an open connection and the NWRFC protocol, and it
    /// checks these in that order.
    /// </summary>
    public void Execute(string tid, string queue)
    {
      if (String.IsNullOrEmpty(tid)) { throw new ArgumentException("cannot be null or empty", nameof(tid)); }
      if (String.IsNullOrEmpty(queue)) { throw new ArgumentException("cannot be null or empty", nameof(queue)); }

      IR3Connection connection = Connection;
      if (connection == null) { throw new ERPException(Messages.NoConnectionAssigned); }
      if (!connection.IsOpen) { throw new InvalidOperationException("connection is closed"); }
      if (ClientProtocol.NWRFC != connection.Protocol) { throw new InvalidOperationException("qRFC is only supported for ClientProtocol.NWRFC"); }

      this.ExecuteImplementation(tid, queue);
    }

    /// <summary>
    /// Call with a transaction ID over either protocol, with no queue.
    /// </summary>
    public void Execute(string tid)
    {
      if (String.IsNullOrEmpty(tid)) { throw new ArgumentException("cannot be null or empty", nameof(tid)); }

      IR3Connection connection = Connection;
      if (connection == null) { throw new ERPException(Messages.NoConnectionAssigned); }
      if (!connection.IsOpen) { throw new InvalidOperationException("connection is closed"); }

      this.ExecuteImplementation(tid, null);
    }

    /// <summary>
    /// Plain call with neither a tid nor a queue; it is virtual so subclasses can change how a call
    /// runs.
    /// </summary>
    public virtual void Execute()
    {
      IR3Connection connection = Connection;
      if (connection == null) { throw new ERPException(Messages.NoConnectionAssigned); }
      if (!connection.IsOpen) { throw new InvalidOperationException("connection is closed"); }

      this.ExecuteImplementation(null, null);
    }

    private void WriteLog(string suffix)
    {
      // Requires Connection to be an R3Connection. Nothing is written unless logging is on and
      // LogDir is set.
      R3Connection connection = (R3Connection)Connection;
      string logDir = connection.LogDir;
      if (!connection.Logging || String.IsNullOrEmpty(logDir)) { return; }

      // Slashes in the name would act as path separators. For example, "/ABC/F" with suffix "s"
      // gives the prefix followed by "__ABC_F_cs.xml".
      string xmlFilename = Global.GetLogPrefix() + "_" + Name.Replace("/", "_") + "_c" + suffix + ".xml";
      SaveToXML(Path.Combine(logDir, xmlFilename));
    }

    /// <summary>
    /// Snapshot taken before the call ("s"); LogPostExecute takes one after the call ("r").
    /// </summary>
    internal void LogPreExecute() => WriteLog("s");

    internal void LogPostExecute() => WriteLog("r");

    /// <summary>
    /// Writes an RfcFunction element with a Name attribute and four wrapper elements. Read accepts
    /// the wrappers in any order.
    /// </summary>
    void IXmlPersist.Write(XmlWriter writer)
    {
      writer.WriteStartElement("RfcFunction");
      writer.WriteAttributeString("Name", name);

      writer.WriteStartElement("Imports");
      ((IXmlPersist)Imports).Write(writer);
      writer.WriteEndElement();

      writer.WriteStartElement("Exports");
      ((IXmlPersist)Exports).Write(writer);
      writer.WriteEndElement();

      writer.WriteStartElement("Changings");
      ((IXmlPersist)Changings).Write(writer);
      writer.WriteEndElement();

      writer.WriteStartElement("Tables");
      ((IXmlPersist)Tables).Write(writer);
      writer.WriteEndElement();

      writer.WriteEndElement();
    }

    void IXmlPersist.Read(XmlReader reader)
    {
      RFCParameterCollection imports = Imports;
      RFCParameterCollection exports = Exports;
      RFCParameterCollection changings = Changings;
      RFCTableCollection tables = Tables;
      // The collections are cleared first, so they are left empty even when the root element check
      // below throws.
      imports.Clear();
      exports.Clear();
      changings.Clear();
      tables.Clear();
      if (!reader.IsStartElement("RfcFunction"))
      {
        throw new ERPException(Messages.NoRfcFunctionnodefound);
      }

      name = reader.GetAttribute("Name") ?? String.Empty;
      reader.ReadStartElement();
      while (reader.IsStartElement())
      {
        // An empty wrapper such as <Tables/> has no end tag, so it is consumed with a single read
        // and its collection stays empty.
        if (reader.IsEmptyElement) { reader.ReadStartElement(); continue; }
        switch (reader.Name)
        {
          case "Imports":
            reader.ReadStartElement();
            ((IXmlPersist)imports).Read(reader);
            reader.ReadEndElement();
            break;

          case "Exports":
            reader.ReadStartElement();
            ((IXmlPersist)exports).Read(reader);
            reader.ReadEndElement();
            break;

          case "Changings":
            reader.ReadStartElement();
            ((IXmlPersist)changings).Read(reader);
            reader.ReadEndElement();
            break;

          case "Tables":
            reader.ReadStartElement();
            ((IXmlPersist)tables).Read(reader);
            reader.ReadEndElement();
            break;

          default:
            // Unknown child elements are skipped whole, with their content, so extra data does not
            // break loading.
            reader.Skip();
            break;
        }
      }

      reader.ReadEndElement();
    }

    /// <summary>
    /// The caller owns the writer; it is flushed but not disposed.
    /// </summary>
    public void SaveToXML(XmlWriter writer)
    {
      ((IXmlPersist)this).Write(writer);
      writer.Flush();
    }

    public void SaveToXML(string path)
    {
      // XmlWriter.Create with a path creates the file or overwrites an existing one.
      using (var writer = XmlWriter.Create(path, XmlHelper.writerSettings))
      {
        ((IXmlPersist)this).Write(writer);
        writer.Flush();
      }
    }

    public string SaveToXML()
    {
      // 8192 is only the starting capacity; the builder grows as needed.
      StringBuilder sb = new StringBuilder(8192);
      using (var writer = XmlWriter.Create(sb, XmlHelper.writerSettings))
      {
        ((IXmlPersist)this).Write(writer);
        writer.Flush();
      }
      return sb.ToString();
    }

    /// <summary>
    /// The reader must be positioned on the RfcFunction element, or Read throws an ERPException.
    /// </summary>
    public void LoadFromXML(XmlReader reader)
    {
      ((IXmlPersist)this).Read(reader);
    }

    public void LoadFromXML(string path)
    {
      using (var reader = XmlReader.Create(path, XmlHelper.readerSettings))
      {
        ((IXmlPersist)this).Read(reader);
      }
    }

    public void LoadFromXML(TextReader reader)
    {
      using (var xmlReader = XmlReader.Create(reader, XmlHelper.readerSettings))
      {
        ((IXmlPersist)this).Read(xmlReader);
      }
    }

    public void LoadFromXMLString(string xml)
    {
      using (var reader = new StringReader(xml))
      using (var xmlReader = XmlReader.Create(reader, XmlHelper.readerSettings))
      {
        ((IXmlPersist)this).Read(xmlReader);
      }
    }
  }
}
