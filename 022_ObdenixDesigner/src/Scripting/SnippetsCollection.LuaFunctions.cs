/*
 * Builds the Lua snippet tree for functions by reading the project's current connections, edge
 * devices, variable lists, resources and scripts, and turning each into named groups of insertable
 * calls. Everything hangs under one root node created at the start. Sections add children to it in
 * a fixed order, and the root is appended to the caller's collection only as the last step. A
 * single group variable is reused as a cursor for whichever section is being built, so each
 * section reassigns it before adding entries. Several sections appear only for UI packages or only
 * when matching project data exists.
 */
using Obdenix.BuildingBlocks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Obdenix.Designer.Scripting
{
  internal partial class SnippetsCollection
  {
    /// <summary>
    /// Rebuilds the whole function tree from scratch on every call. It reads live project state
    /// through Package, ObdenixProject, ConnectionManagerHelper and DataHelper, so the result
    /// reflects the project as it is at call time. It adds exactly one node, the root, to
    /// codeSnippets, and only after every section has been built. An exception thrown outside the
    /// extension try block leaves codeSnippets unchanged.
    /// </summary>
    public void AddLuaItemsForFunctions(ObservableCollection<SnippetNodeItem> codeSnippets)
    {
      // The @ prefix lets the keyword base serve as a local name. This root node starts expanded,
      // and every main group below, from publishing through timer scripts, is attached to it.
      var @base = new LuaFirstLevelSnippetNodeItem("Loc _General_FUNCTIONS_2")
      {
        IsExpanded = true
      };

      // ---------------------------------------------
      // Publish to external systems
      // ---------------------------------------------
      var ps = @base.AddMainGroup("Loc SnippetsCollection_PublishToExternalSystem");

      // Shared cursor reused by every section below. The connection loop reassigns it once per
      // connection, and each later section reassigns it before adding entries. Code that adds to
      // group must therefore run after the assignment for its own section.
      LuaGroupSnippetNodeItem group = null;

      // Connections

      var connections = ConnectionManagerHelper.GetAllScriptable();
      // The connections node and the per-connection groups are built only when at least one
      // scriptable connection exists. The guard also tolerates a null result. The edge, Azure,
      // mail and later sections run either way.
      if (connections != null && connections.Count > 0)
      {
        // Added straight to Children rather than through AddGroup, with the Intellisense scope and
        // the name connections. This places it beside the per-connection groups created in the
        // loop that follows.
        ps.Children.Add(new LuaGroupSnippetNodeItem("Loc _General_Connections",
          "Loc SnippetsCollection_GetConnectionObjects_",
          "connections", SnippetScope.Intellisense));

        // Each scriptable connection gets its own group. Its entries embed that connection's Id,
        // so the sample calls target that exact connection.
        foreach (var connection in connections)
        {
          // The display name forms the bracketed part of the group label. For example, a
          // connection named Press whose display name is X is shown as Press (X).
          var type = connection.GetDisplayName();

          // Reassigning the shared cursor here means every entry added in the type branches below
          // lands in this connection's group. The exception is the SAP branch, which narrows it to
          // a nested group.
          group = ps.AddGroup(connection.Name + " (" + type + ")",
                   "Loc SnippetsCollection_GetTheInformationOfThisConnection_");

          // Every connection type receives this getfromid entry, whatever its type. Connections
          // that match none of the type checks below end up with this entry as their only content.
          group.AddMethod("Loc SnippetsCollection_GetConnection",
                  "Loc SnippetsCollection_GetConnectionObject_",
                  "connections.getfromid('", "')",
                  "connections.getfromid('" + connection.Id + "')", ReturnType.Void);

          // The type checks form a single else-if chain, so only the first matching branch
          // contributes entries for a given connection. In the methods added here, the two-part
          // template carries an empty id in getfromid(''), while the full sample call carries the
          // real connection Id.
          if (connection is MqttConnectionInfo)
          {
            // Both MQTT entries publish on a topic. The only difference is publish versus
            // publishretain, and the samples show a plain topic and a nested topic path.
            group.AddMethod("Loc _General_Publish_1",
                  "Loc SnippetsCollection_PublishAMessageOnATopicToTheBroker_AssociatedWithThisConnect",
                  "connections.getfromid('').publish('", "', '')",
                  "connections.getfromid('" + connection.Id + "').publish('topic', 'message')", ReturnType.Void);
            group.AddMethod("Loc SnippetsCollection_PublishRetain",
                  "Loc SnippetsCollection_PublishARetainingMessageOnATopicToTheBroker_AssociatedWithTh",
                  "connections.getfromid('').publishretain('", "', '')",
                  "connections.getfromid('" + connection.Id + "').publishretain('topic/subtopic', 'message')", ReturnType.Void);
          }
          else if (connection is OpcUaConnectionInfo)
          {
            // The OPC UA branch offers read, write and method calls. Each sample names its node id
            // arguments as placeholders for the script author to replace.
            group.AddMethod("Loc _General_GetVariable",
                "Loc SnippetsCollection_ReadTheValueForANodeFromTheOPCUAServer_",
                "connections.getfromid('').readvalue('", "')",
                "connections.getfromid('" + connection.Id + "').readvalue('nodeId')", ReturnType.Void);
            group.AddMethod("Loc _General_SetVariable_1",
                "Loc SnippetsCollection_WriteTheValueToANodeOfTheOPCUAServer_",
                "connections.getfromid('').writevalue('", "', )",
                "connections.getfromid('" + connection.Id + "').writevalue('nodeId', 'value')", ReturnType.Void);
            // The sample shows a variable-length argument list: an object node id, a method node
            // id, then any number of arguments, written with a trailing ellipsis.
            group.AddMethod("Loc SnippetsCollection_CallMethod",
                "Loc SnippetsCollection_InvokeAMethodOfTheOPCServerForASpecifiedObjectWithGivenArgum",
                "connections.getfromid('').callmethod('", "', '', '', 0, ...)",
                "connections.getfromid('" + connection.Id + "').callmethod('objectNodeId', 'methodNodeId', 'argument1', 2,...)", ReturnType.Void);

          }
          else if (connection is S7ConnectionInfo)
          {
            // S7 entries sit one level deeper, in a sub-group of the connection group. The shared
            // cursor itself still points at the connection group.
            var s7Group = group.AddGroup("Loc SnippetsCollection_WriteToPLC", "Loc SnippetsCollection_MethodsToSetVariablesOnTheDefinedPLC_");
            // The data block variant takes a block number first and then an address, a type name
            // and a value. The memory, input and output variants that follow omit the block number
            // and take the other three.
            s7Group.AddMethod("Loc SnippetsCollection_SetDataBlockVariable",
                "Loc SnippetsCollection_WriteAValueToADatablockVariable_",
                "connections.getfromid('').setdatablockvar(", ", '', '', '')",
                "connections.getfromid('" + connection.Id + "').setdatablockvar(dbnr, '0.0', 'Int', '100')", ReturnType.Void);
            s7Group.AddMethod("Loc SnippetsCollection_SetMemoryVariable",
                "Loc SnippetsCollection_WriteAValueToMemory_",
                "connections.getfromid('').setmemoryvar(", "'', '', '')",
                "connections.getfromid('" + connection.Id + "').setmemoryvar('0.0', 'Int', '100')", ReturnType.Void);
            s7Group.AddMethod("Loc SnippetsCollection_SetInputVariable",
                "Loc SnippetsCollection_WriteAValueToAnInput_",
                "connections.getfromid('').setinputvar(", "'', '', '')",
                "connections.getfromid('" + connection.Id + "').setinputvar('0.0', 'Int', '100')", ReturnType.Void);
            s7Group.AddMethod("Loc SnippetsCollection_SetOutputVariable",
                "Loc SnippetsCollection_WriteAValueToAnOutput_",
                "connections.getfromid('').setoutputvar(", "'', '', '')",
                "connections.getfromid('" + connection.Id + "').setoutputvar('0.0', 'Int', '100')", ReturnType.Void);

          }
          else if (connection is ModbusConnectionInfo)
          {

            // The five Modbus write entries pair a start or single address with a value: a bool, a
            // uint16, or arrays of bool, uint16 or float. Only the samples name these argument
            // types.
            group.AddMethod("Loc _General_WriteSingleCoil",
                "Loc SnippetsCollection_WriteASingleBooleanValueToASpecifiedAddressOnTheModbusServer",
                "connections.getfromid('').writesinglecoil('", "',)",
                "connections.getfromid('" + connection.Id + "').writesinglecoil(address, bool)", ReturnType.Void);
            group.AddMethod("Loc _General_WriteSingleRegister",
                "Loc SnippetsCollection_WriteASingleRegisterValueToASpecifiedAddressOnTheModbusServe",
                "connections.getfromid('').writesingleregister('", "',)",
                "connections.getfromid('" + connection.Id + "').writesingleregister(address, uint16)", ReturnType.Void);
            group.AddMethod("Loc SnippetsCollection_WriteMultipleCoils",
                "Loc SnippetsCollection_WriteMultipleBooleanValuesToTheModbusServer_StartingAtASpeci",
                "connections.getfromid('').writemultiplecoils('", "',)",
                "connections.getfromid('" + connection.Id + "').writemultiplecoils(startAddress, bool[])", ReturnType.Void);
            group.AddMethod("Loc SnippetsCollection_WriteMultipleRegisters",
                "Loc SnippetsCollection_WriteMultipleRegisterValuesToTheModbusServer_StartingAtASpec",
                "connections.getfromid('').writemultipleregisters('", "',)",
                "connections.getfromid('" + connection.Id + "').writemultipleregisters(startAddress, uint16[])", ReturnType.Void);
            group.AddMethod("Loc SnippetsCollection_WriteMultipleFloatingPointRegisters",
                "Loc SnippetsCollection_WriteMultipleFloatingPointValuesToRegistersOfTheModbusServer",
                "connections.getfromid('').writemultiplefloatingpointregisters('", "',)",
                "connections.getfromid('" + connection.Id + "').writemultiplefloatingpointregisters(startAddress, float[])", ReturnType.Void);

          }
          else if (connection is EthernetIpConnectionInfo)
          {

            // The EtherNet/IP read and write entries both address a value by program name and tag
            // name. The write entry takes the value as a third argument.
            group.AddMethod("Loc SnippetsCollection_ReadTag",
                "Loc SnippetsCollection_ReadATagValueFromAPlc_",
                "connections.getfromid('').readtag('", "','')",
                "connections.getfromid('" + connection.Id + "').readtag('programName', 'tagName')", ReturnType.Void);
            group.AddMethod("Loc _General_WriteTag",
                "Loc SnippetsCollection_WriteTagValueToPlc_",
                "connections.getfromid('').writetag('", "','','')",
                "connections.getfromid('" + connection.Id + "').writetag('programName', 'tagName', value)", ReturnType.Void);

          }
          else if (connection is BeckhoffConnectionInfo)
          {

            // The Beckhoff entries mirror the EtherNet/IP ones, using readvariable and
            // writevariable with a program name, a variable name and, for writing, a value.
            group.AddMethod("Loc SnippetsCollection_ReadVariable",
                "Loc SnippetsCollection_ReadVariableValueFromThePlc",
                "connections.getfromid('').readvariable('", "','')",
                "connections.getfromid('" + connection.Id + "').readvariable('programName', 'tagName')", ReturnType.Void);
            group.AddMethod("Loc SnippetsCollection_WriteVariable",
                "Loc SnippetsCollection_WriteVariableValueToThePlc",
                "connections.getfromid('').writevariable('", "','','')",
                "connections.getfromid('" + connection.Id + "').writevariable('programName', 'variableName', value)", ReturnType.Void);

          }
          else if (connection is SqlServerConnectionInfo)
          {

            // The SQL Server examples are complete open, execute, close scripts built around this
            // connection's Id. This one uses escaped \n line breaks.
            group.AddExample("Loc _General_RunSQLQuery_1",
                              "local con = connections.getfromid('" + connection.Id + "')\ncon.open()\ncon.execute(\"SELECT * FROM [database].[Table]\")\ncon.close()\n");

            // This example starts with an explicit \r\n and then switches to a verbatim string.
            // The rest of its line breaks are therefore whatever line endings this source file
            // contains.
            group.AddExample("Loc SnippetsCollection_RunSQLInsert",
                              "--Create SQL object with connection data\r\nlocal con = connections.getfromid('" + connection.Id + @"')
-- Connect to SQL server
con.open()
-- Execute SQL statements
local res = con.executenonquery(""INSERT INTO [database].[Table]([TextColumn],[NumberColumn]) VALUES('Hello', 111)"")
-- Disconnect from SQL server
con.close()
");

            // The SQL Server open and close entries are limited to the ScriptBox scope. They take
            // a single complete call rather than a two-part template.
            group.AddMethod("Loc _General_OpenConnection",
                "Loc SnippetsCollection_OpensASQLConnection_",
                "connections.getfromid('" + connection.Id + "').open()",
                 SnippetScope.ScriptBox, ReturnType.Void);
            group.AddMethod("Loc _General_CloseConnection",
                "Loc SnippetsCollection_ClosesASQLConnection_",
                "connections.getfromid('" + connection.Id + "').close()",
                 SnippetScope.ScriptBox, ReturnType.Void);

          }
          else if (connection is OracleConnectionInfo)
          {

            // The Oracle examples follow the same open, execute, close shape as the SQL Server
            // ones. Their verbatim strings double the quote characters to embed the SQL text.
            group.AddExample("Loc _General_ExecuteQuery",
                              @"--Create Oracle object with connection data
local con = connections.getfromid('" + connection.Id + @"')
-- Connect to Oracle server
con.open()
-- Execute SQL statements
con.execute(""SELECT * FROM [database].[Table]"")
-- Disconnect from Oracle server
con.close()
");

            group.AddExample("Loc _General_ExecuteNon_query_1",
                             @"--Create Oracle object with connection data
local con = connections.getfromid('" + connection.Id + @"')
-- Connect to Oracle server
con.open()
-- Execute SQL statements
local res = con.executenonquery(""INSERT INTO [database].[Table]([TextColumn],[NumberColumn]) VALUES('Hello', 111)"")
-- Disconnect from Oracle server
con.close()
");

            // Unlike many entries in this method, these Oracle open and close entries pass
            // SnippetScope.ScriptBox explicitly.
            group.AddMethod("Loc _General_OpenConnection",
                              "Loc SnippetsCollection_OpensAOracleConnection_",
                              "connections.getfromid('" + connection.Id + "').open()",
                               SnippetScope.ScriptBox, ReturnType.Void);
            group.AddMethod("Loc _General_CloseConnection",
                "Loc SnippetsCollection_ClosesAOracleConnection_",
                "connections.getfromid('" + connection.Id + "').close()",
                 SnippetScope.ScriptBox, ReturnType.Void);

          }
          else if (connection is OdbcConnectionInfo)
          {

            // The ODBC examples repeat the Oracle pattern with different comment text. Only the
            // embedded connection Id ties each example to its connection.
            group.AddExample("Loc _General_ExecuteQuery",
                              @"--Create ODBC object with connection data
local con = connections.getfromid('" + connection.Id + @"')
-- Connect to ODBC server
con.open()
-- Execute SQL statements
con.execute(""SELECT * FROM [database].[Table]"")
-- Disconnect from ODBC server
con.close()
");

            group.AddExample("Loc _General_ExecuteNon_query_1",
                             @"--Create ODBC object with connection data
local con = connections.getfromid('" + connection.Id + @"')
-- Connect to ODBC server
con.open()
-- Execute SQL statements
local res = con.executenonquery(""INSERT INTO [database].[Table]([TextColumn],[NumberColumn]) VALUES('Hello', 111)"")
-- Disconnect from ODBC server
con.close()
");

            // The ODBC open and close entries are likewise restricted to the ScriptBox scope.
            group.AddMethod("Loc _General_OpenConnection",
                            "Loc SnippetsCollection_OpensAODBCConnectio_n",
                             "connections.getfromid('" + connection.Id + "').open()",
                                    SnippetScope.ScriptBox, ReturnType.Void);
            group.AddMethod("Loc _General_CloseConnection",
                "Loc SnippetsCollection_ClosesAODBCConnection_",
                "connections.getfromid('" + connection.Id + "').close()",
                 SnippetScope.ScriptBox, ReturnType.Void);

          }
          else if (connection is SapConnectionInfo)
          {

            // The SAP example does not use connection.Id. It builds a connection through
            // sap.createconnection from a placeholder connection string whose expected key format
            // is spelled out in the Lua comment.
            group.AddExample("Loc SnippetsCollection_SAPSelect",
                              @"--Create SAP object with connection data (format: 'ASHOST= SYSNR= USER= PASSWD= LANG= CLIENT= ')
local con = sap.createconnection('[ConnectionString]')
-- Connect to SAP system
con.open()
-- Execute XtractQL statements (see help)
local res = sap.execute(con, ""SELECT TOP 10 MATNR,MAKTX FROM MAKT WHERE MATNR != ''"")
-- Disconnect from SAP system
con.close()
");


            // This narrows the shared cursor to a nested functions group inside the SAP connection
            // group. Because the cursor is reassigned at the top of the next loop iteration, the
            // nesting does not leak into other connections.
            group = group.AddGroup("Loc _General_Functions_1_2");


            // The SAP entries refer to a local named con rather than a getfromid lookup. They
            // assume a script that first creates con with sap.createconnection, as the example
            // above does.
            group.AddMethod("Loc _General_CreateConnection",
                              "Loc SnippetsCollection_DefinesASAPConnection_",
                               "sap.createconnection('[ConnectionString]')", ReturnType.Void);
            group.AddMethod("Loc _General_OpenConnection",
                            "Loc SnippetsCollection_OpensASAPConnection_",
                            "con.open()",
                             SnippetScope.ScriptBox, ReturnType.Void);
            group.AddMethod("Loc _General_CloseConnection",
                "Loc SnippetsCollection_ClosesASAPConnection_",
                "con.close()",
                 SnippetScope.ScriptBox, ReturnType.Void);
            // In the sample, sap.execute takes the connection object as its first argument and the
            // query text as its second.
            group.AddMethod("Loc _General_ExecuteQuery",
                              "Loc SnippetsCollection_ExecutesASAPQuery_",
                              "sap.execute(", ", '')",
                              "sap.execute(con, \"SELECT TOP 10 MATNR,MAKTX FROM MAKT WHERE MATNR != '123'\")", ReturnType.Void);

          }
        }
      }
      // Obdenix EDGEs

      if (Package.Data.ContainsEdges(out var edgeTables))
      {
        // The edge group is created only when ContainsEdges returns true and supplies the edge
        // tables through its out argument.
        group = ps.AddGroup("Loc _General_ObdenixEdge");

        foreach (var edgeTable in edgeTables)
        {
          // Each edge table gets a group named after the table. That same name also forms the
          // middle segment of every data path below.
          var dataEdgeGroup = group.AddGroup(edgeTable.Name);

          foreach (var edgeRow in edgeTable.Items)
          {
            // The edge's name is read from the column at NameColIndex of each row. If that cell
            // does not hold a string, edgeName is null, and string interpolation turns the null
            // into an empty path segment.
            var edgeName = edgeRow.Properties[edgeTable.NameColIndex].Value as string;
            var edgeGroup = dataEdgeGroup.AddGroup(edgeName,
                                "Loc _General_TheEdgeWithTheSpecifiedName_");

            // Only two edge types add entries: Edge1 gets an output pin setter and sound playback,
            // and EdgeAdc gets a port toggle. Rows of any other type keep an empty edge group.
            if (edgeTable.EdgeType == ObdenixEdgeType.Edge1)
            {
              edgeGroup.AddMethod("Loc SnippetsCollection_SetOutputPin",
                  "Loc SnippetsCollection_FunctionToSetTheValueOfAnOutputPin_",
                  $"data.{edgeTable.Name}.{edgeName}.setoutputpin(",
                  " , )", $"data.{edgeTable.Name}.{edgeName}.setoutputpin(0, true)", ReturnType.Void);

              // Enum.GetValues returns the members sorted by their underlying value. The sound
              // number in each snippet is therefore the member's position in that sorted order,
              // not its numeric value.
              var possible = Enum.GetValues(typeof(EdgeSoundEfxEnum));
              var playFeature = edgeGroup.AddGroup("Loc _General_PlaySound_1", "Loc SnippetsCollection_FunctionToPlayASoundOnTheEdge_ThereAreANumberPossibilities_S");
              var index = 0;
              // index++ numbers the sounds from zero in loop order. For example, the third member
              // produces playsound(2, 100). The second argument, 100, is fixed in every sample.
              foreach (var p in possible)
              {
                // The label is formatted from a resource with the enum member itself as the
                // argument. The call passes no separate tooltip, unlike the set-output-pin entry
                // above it.
                playFeature.AddMethod(ResourcesHelper.GetValue("SnippetsCollection_Play_0_", p),
                    $"data.{edgeTable.Name}.{edgeName}.playsound({index++}, 100)", ReturnType.Void);
              }
            }
            else if (edgeTable.EdgeType == ObdenixEdgeType.EdgeAdc)
            {
              // The EdgeAdc port entry uses the same two-part template style as the output pin
              // entry. Its sample passes port 1 and true.
              edgeGroup.AddMethod("Loc SnippetsCollection_EnableDisablePort",
                  "Loc SnippetsCollection_FunctionToEnableTheOrDisableAPort",
                  $"data.{edgeTable.Name}.{edgeName}.setport(", " , )",
                  $"data.{edgeTable.Name}.{edgeName}.setport(1, true)", ReturnType.Void);
            }
          }
        }

      }

      // ---------------------------------------------
      // Azure
      // ---------------------------------------------

      {
        // The Azure group is always added. Its examples call fixed data source names, so they run
        // only if a project defines sources with those names.
        group = ps.AddGroup("Loc SnippetsCollection_Azure");
        group.AddExample("Loc SnippetsCollection_SendAzureIoTHubEvent",
                     @"--Create message properties (optional)
local props = {}
props.propval1 = 'ABCXYZ'
props.propval2 = '180872'
local message = 'This is my message!'
--Send event to IoT Hub
data.azureiothubdatasource1.sendevent(message, props)
--Send event to IoT Hub without properties
data.azureiothubdatasource1.sendevent(message)
");

        // This mirrors the IoT Hub example for an Event Hub source. It shows sendevent both with
        // and without the optional properties table.
        group.AddExample("Loc SnippetsCollection_SendAzureEventHubEvent",
                    @"--Create message properties (optional)
local props = {}
props.propval1 = 'ABCXYZ'
props.propval2 = '180872'
local message = 'This is my message!'
--Send event to Event Hub
data.azureeventhubdatasource1.sendevent(message, props)
--Send event to Event Hub without properties
data.azureeventhubdatasource1.sendevent(message)
");

      }

      // ---------------------------------------------
      // EMail
      // ---------------------------------------------

      {
        // The mail group carries the code mail and the Both scope. The connection subgroups and
        // the server subgroup below repeat those same values.
        group = ps.AddGroup("Loc _General_Email", "Loc _General_Email", "mail", SnippetScope.Both);

        // Only connections that are MailConnectionInfo appear here. Each gets four send variants
        // whose templates target that connection through getfromid with double-quoted ids.
        var mailConnections = ConnectionManagerHelper.GetAllOfType(typeof(MailConnectionInfo));

        foreach (var connection in mailConnections)
        {
          var connectionGroup = group.AddGroup(connection.Name,
                 connection.GetDisplayName(), "mail", SnippetScope.Both);

          // The template fragments address this connection by Id. The sample call uses the
          // mail.send form instead.
          connectionGroup.AddMethod("Loc _General_SendEmail",
                "Loc _General_SendEmail",
                "connections.getfromid(\"" + connection.Id + "\").send('",
                "', '', '')",
                 "mail.send('[mailTo]','[Subject]','[Body]')", ReturnType.Void);

          connectionGroup.AddMethod("Loc _General_SendEmailWithScreenshot",
                "Loc _General_SendEmailWithScreenshot",
                $"connections.getfromid(\"{connection.Id}\").sendwithscreenshot('",
                "', '', '')",
                 "mail.sendwithscreenshot('[mailTo]','[Subject]','[Body]')", ReturnType.Void);

          connectionGroup.AddMethod("Loc _General_SendEmailWithScreenshotInBody",
                "Loc _General_SendEmailWithScreenshotInBody",
                $"connections.getfromid(\"{connection.Id}\").sendwithscreenshotinbody('",
                "', '', '')",
                 "mail.sendwithscreenshotinbody('[mailTo]','[Subject]','[Body]')", ReturnType.Void);

          // The attachment variant takes two more arguments than plain send, base64 content and a
          // file name. Its template pre-fills attachment.pdf as the file name.
          connectionGroup.AddMethod("Loc _General_SendEmailWithAttachment",
                "Loc _General_SendEmailWithAttachment",
                "connections.getfromid(\"" + connection.Id + "\").sendwithattachment('",
                "', '', '', '', 'attachment.pdf')",
                 "mail.sendwithattachment('[mailTo]','[Subject]','[Body]','[Base64Content]','[FileName]')", ReturnType.Void);

        }

        // These server-based entries are added even when the project has no mail connections. They
        // call the mail object directly instead of going through getfromid.
        var p = group.AddGroup("Loc _General_EmailViaObdenixServer", "Loc _General_EmailViaObdenixServer", "mail", SnippetScope.Both);

        p.AddMethod("Loc _General_SendEmail",
                "Loc _General_SendEmail",
                "mail.send('",
                "', '', '')",
                 "mail.send('[mailTo]','[Subject]','[Body]')", ReturnType.Void);

        p.AddMethod("Loc _General_SendEmailWithScreenshot",
                "Loc _General_SendEmailWithScreenshot",
                "mail.sendwithscreenshot('",
                "', '', '')",
                 "mail.sendwithscreenshot('[mailTo]','[Subject]','[Body]')", ReturnType.Void);

        p.AddMethod("Loc _General_SendEmailWithScreenshotInBody",
                "Loc _General_SendEmailWithScreenshotInBody",
                "mail.sendwithscreenshotinbody('",
                "', '', '')",
                 "mail.sendwithscreenshotinbody('[mailTo]','[Subject]','[Body]')", ReturnType.Void);

        p.AddMethod("Loc _General_SendEmailWithAttachment",
                "Loc _General_SendEmailWithAttachment",
                "mail.sendwithattachment('",
                "', '', '', '', 'attachment.pdf')",
                 "mail.sendwithattachment('[mailTo]','[Subject]','[Body]','[Base64Content]','[FileName]')", ReturnType.Void);

        // Each Microsoft Graph connection gets its own mail subgroup. The same connection type is
        // queried again for OneDrive and SharePoint, so every such connection appears in all three
        // places.
        foreach (var connection in ConnectionManagerHelper.GetAllOfType(typeof(MicrosoftGraphConnectionInfo)))
        {
          var connectionGroup = group.AddGroup(connection.Name,
                 connection.GetDisplayName(), "mail", SnippetScope.Both);

          // The Graph send sample orders its arguments as subject, to, content. The attachment
          // sample below orders them as to, subject, content, followed by base64 content and a
          // file name.
          connectionGroup.AddMethod("Loc SnippetsCollection_Send_Mail",
                "Loc SnippetsCollection_Send_Mail_Using_Your_Microsoft_Outlook_Account",
                "connections.getfromid('" + connection.Id + "').sendmail('subject', 'to', 'content')",
                 ReturnType.Void);

          connectionGroup.AddMethod("Loc _General_SendEmailWithAttachment",
                "Loc SnippetsCollection_Send_Mail_With_Attachment_Using_Your_Microsoft_Outlook_Account",
                "connections.getfromid('" + connection.Id + "').sendmailwithattachment('to', 'subject', 'content', 'base64Content', 'fileName')",
                 ReturnType.Void);

          connectionGroup.AddMethod("Loc SnippetsCollection_Set_Mail_As_Read",
                "Loc SnippetsCollection_Set_Mail_As_Read_Using_Your_Microsoft_Outlook_Account",
                "connections.getfromid('" + connection.Id + "').setmailasread('emailID', 'isRead')",
                 ReturnType.Void);

          connectionGroup.AddMethod("Loc SnippetsCollection_Move_Mail_To_Folder",
                "Loc SnippetsCollection_Move_Mail_Using_Your_Microsoft_Outlook_Account",
                "connections.getfromid('" + connection.Id + "').movemailtofolder('emailID', 'folderName')",
                 ReturnType.Void);
        }
      }

      // ---------------------------------------------
      // Onedrive
      // ---------------------------------------------

      group = ps.AddGroup("Loc FileSourceType_OneDrive");

      // The OneDrive group is added unconditionally, so it stays empty when there are no Graph
      // connections.
      foreach (var connection in ConnectionManagerHelper.GetAllOfType(typeof(MicrosoftGraphConnectionInfo)))
      {
        var connectionGroup = group.AddGroup(connection.Name,
        connection.GetDisplayName());

        // The template prefix already contains the folder /drive/root:/myfolder. The part left to
        // fill in is the file name.
        connectionGroup.AddMethod("Loc SnippetsCollection_SendScreenshotToOneDrive",
            "Loc SnippetsCollection_Send_Screenshot_To_The_Specified_OneDrive_Folder",
            "connections.getfromid('" + connection.Id + "').savescreenshottoonedrive('/drive/root:/myfolder', '",
            "', '')",
            "connections.getfromid('" + connection.Id + "').savescreenshottoonedrive('/drive/root:/myfolder', 'filename.jpg')", ReturnType.Void);
        // The base64 sample adds a third argument, the base64String variable, after the folder and
        // file name.
        connectionGroup.AddMethod("Loc SnippetsCollection_SaveBase64ToOneDrive",
            "Loc SnippetsCollection_SavesABase64StringAsBytesToTheOneDriveFile_",
            "connections.getfromid('" + connection.Id + "').savebase64toonedrive('/drive/root:/myfolder', '",
            "', '')",
            "connections.getfromid('" + connection.Id + "').savebase64toonedrive('/drive/root:/myfolder', 'filename.jpg', base64String)", ReturnType.Void);
      }

      // ---------------------------------------------
      // Sharepoint
      // ---------------------------------------------

      group = ps.AddGroup("Loc FileSourceType_SharePoint");

      // The SharePoint group is built exactly like the OneDrive one, but its folder argument is
      // left to the script author instead of being pre-filled.
      foreach (var connection in ConnectionManagerHelper.GetAllOfType(typeof(MicrosoftGraphConnectionInfo)))
      {
        var connectionGroup = group.AddGroup(connection.Name,
        connection.GetDisplayName());

        // This entry reuses the OneDrive screenshot tooltip resource with SharePoint's own method
        // name.
        connectionGroup.AddMethod("Loc SnippetsCollection_SendScreenshotToSharePoint",
            "Loc SnippetsCollection_Send_Screenshot_To_The_Specified_OneDrive_Folder",
            "connections.getfromid('" + connection.Id + "').savescreenshottosharepoint('",
             "', '')",
            "connections.getfromid('" + connection.Id + "').savescreenshottosharepoint('/folder', 'filename.jpg')", ReturnType.Void);
        connectionGroup.AddMethod("Loc SnippetsCollection_SaveBase64ToSharePoint",
            "Loc SnippetsCollection_SavesABase64StringAsBytesToTheSharePointFile_",
            "connections.getfromid('" + connection.Id + "').savebase64tosharepoint('",
            "', '', '')",
            "connections.getfromid('" + connection.Id + "').savebase64tosharepoint('/folder', 'filename.jpg', base64String)", ReturnType.Void);
      }

      // ---------------------------------------------
      //  Printer
      // ---------------------------------------------
      group = ps.AddGroup("Loc _General_Printer");

      // The printer group holds a single entry taking no arguments.
      group.AddMethod("Loc _General_PrintScreenshot",
                  "Loc _General_PrintScreenshot",
                  "runtime.printscreenshot()", ReturnType.Void);

      // ---------------------------------------------
      //  HTTP
      // ---------------------------------------------

      group = ps.AddGroup("Loc SnippetsCollection_HTTP");

      // Each URL resource connection gets five HTTP examples. GetHttpRequest builds each one from
      // a verb name and the connection's Id.
      foreach (var connection in ConnectionManagerHelper.GetAllOfType(typeof(UrlResourceConnectionInfo)))
      {
        // This passes the http code and the Both scope, matching the generic request group added
        // after the loop.
        var connectionGroup = group.AddGroup(connection.Name, connection.GetDisplayName(), "http", SnippetScope.Both);

        connectionGroup.AddExample("Loc _General_Get", GetHttpRequest("Get", connection.Id));
        connectionGroup.AddExample("Loc _General_Delete", GetHttpRequest("Delete", connection.Id));
        connectionGroup.AddExample("Loc _General_Post", GetHttpRequest("Post", connection.Id));
        connectionGroup.AddExample("Loc _General_Put", GetHttpRequest("Put", connection.Id));
        connectionGroup.AddExample("Loc _General_Patch", GetHttpRequest("Patch", connection.Id));

      }
      {
        // The generic group is always present. It is built with a null id, so it offers the same
        // five verbs without being tied to any connection. Its labels are resolved through
        // ResourcesHelper rather than passed as literal keys.
        var connectionGroup = group.AddGroup(ResourcesHelper.GetValue("SnippetsCollection_HttpRequest"), ResourcesHelper.GetValue("SnippetsCollection_HttpRequest"), "http",
                                              SnippetScope.Both);

        connectionGroup.AddExample("Loc _General_Get", GetHttpRequest("Get", null));
        connectionGroup.AddExample("Loc _General_Delete", GetHttpRequest("Delete", null));
        connectionGroup.AddExample("Loc _General_Post", GetHttpRequest("Post", null));
        connectionGroup.AddExample("Loc _General_Put", GetHttpRequest("Put", null));
        connectionGroup.AddExample("Loc _General_Patch", GetHttpRequest("Patch", null));
      }


      // ---------------------------------------------
      // Obdenix Hub
      // ---------------------------------------------

      group = ps.AddGroup("Loc _General_ObdenixHub");

      // Hub connection management is offered only in UI packages. The alert, log and save
      // entries below it are added for every project type.
      if (ObdenixProject.Package.Type == PackageInfoTypes.UI)
      {
        var gr = group.AddGroup("Loc _General_Connection");
        // The connection entries include typed return values: a Boolean for the connection check
        // and a String for the URL getter. Many other entries in this method declare Void.
        gr.AddMethod("Loc SnippetsCollection_CheckConnection", "Loc SnippetsCollection_CheckConnectionToolTip",
           "obdenixhub.checkconnection()", ReturnType.Boolean);
        gr.AddMethod("Loc SnippetsCollection_GetHubUrl", "Loc SnippetsCollection_GetHubUrlTip",
                   "obdenixhub.geturl()", ReturnType.String);
        gr.AddMethod("Loc SnippetsCollection_SetHubUrl", "Loc SnippetsCollection_SetHubUrlTip",
                   "obdenixhub.seturl('", "')", ReturnType.Void);
        gr.AddMethod("Loc SnippetsCollection_SetHubGroupKey", "Loc SnippetsCollection_SetHubGroupKeyTip",
                   "obdenixhub.setgroupkey('", "')", ReturnType.Void);
        // The offline and online join entries share the same five-argument template shape.
        gr.AddMethod("Loc SnippetsCollection_JoinObdenixHub", "Loc SnippetsCollection_JoinObdenixHubTip",
                   "obdenixhub.joinobdenixhub('", "', '', '', '', '')", ReturnType.Void);
        gr.AddMethod("Loc SnippetsCollection_JoinObdenixHubOnline", "Loc SnippetsCollection_JoinObdenixHubOnlineTip",
          "obdenixhub.joinobdenixhubonline('", "', '', '', '', '')", ReturnType.Void);
      }
      // The three alert entries differ only in the obdenixhub method they call: sendinfo,
      // sendwarning or sendproblem. Each takes a single text argument.
      group.AddMethod("Loc _General_SendAlert", "Loc SnippetsCollection_SendsAnAlaramOfTypeInfoToTheObdenixHub",
                   "obdenixhub.sendinfo('", "')", ReturnType.Void);

      group.AddMethod("Loc SnippetsCollection_SendWarning", "Loc SnippetsCollection_SendsAnAlaramOfTypeWarningToTheObdenixHub",
                   "obdenixhub.sendwarning('", "')", ReturnType.Void);

      group.AddMethod("Loc SnippetsCollection_SendProblem", "Loc SnippetsCollection_SendsAnAlaramOfTypeProblemToTheObdenixHub",
                  "obdenixhub.sendproblem('", "')", ReturnType.Void);

      // The log entry is added here for every package type. UI packages also get a copy of it in
      // the box group further down.
      group.AddMethod("Loc _General_WriteToLog", "Loc SnippetsCollection_WritesATextIntoTheLogFile_",
                   "obdenix.log('", "')",
                   "obdenix.log('A problem occurred!')", ReturnType.Void);

      // Like the OneDrive and SharePoint versions, the hub save call takes a folder, a file name
      // and a base64 string.
      group.AddMethod("Loc SnippetsCollection_SaveBase64ToHub",
            "Loc SnippetsCollection_SavesABase64StringAsBytesToTheHubFile_",
            "obdenixhub.savebase64('",
            "', '', '')",
            "obdenixhub.savebase64('/folder', 'filename.jpg', base64String)", ReturnType.Void);

      // ToList gathers the list elements once, so the Any check and the loop below see the same
      // set.
      var lists = Package.Data.Elements.OfType<ListElementInfo>().ToList();
      if (lists.Any())
      {
        // The CSV export group appears only when the project has at least one list element.
        var tableGroup = ps.AddGroup("Loc SnippetsCollection_VariableListsCSVExport",
            "Loc SnippetsCollection_ExportTheValuesOfVariableListsAsCSV");

        // This query is deferred, so Package.Resources is filtered with CanExportTo again for each
        // list in the loop.
        var exportDestinations = Package.Resources
                                 .Where(r => r.CanExportTo());

        foreach (var table in lists)
        {
          var g = tableGroup.AddGroup(table.Name,
                "Loc SnippetsCollection_TheVariableListToExport");
          foreach (var destination in exportDestinations)
          {
            // Each list and destination pair gives one entry, labeled with the destination's
            // visible name or an empty string. The call passes the destination ID and appends the
            // visible name as a trailing Lua comment for readability.
            g.AddMethod(destination.VisibleName ?? "",
                "Loc SnippetsCollection_TheLocationToWhichTheListShouldBeExported",
                $"data.{table.Name}.exporttocsv(\"{destination.ID}\") --{destination.VisibleName}",
                ReturnType.Void);
          }
        }
      }


      // The SIP group is added for every package type. Its call entry takes one text argument, and
      // the accept and decline entries take none.
      group = ps.AddGroup("Loc SnippetsCollection_SIPCall");
      group.AddMethod("Loc SnippetsCollection_Call", "SnippetsCollection_CallDesc",
          "sip.call('", "')", ReturnType.Void);
      group.AddMethod("Loc SnippetsCollection_AcceptCall", "SnippetsCollection_AcceptCallDesc",
          "sip.acceptcall()", ReturnType.Void);
      group.AddMethod("Loc SnippetsCollection_DeclineCall", "SnippetsCollection_DeclineCallDesc",
          "sip.declinecall()", ReturnType.Void);

      // ---------------------------------------------
      // Box
      // ---------------------------------------------
      if (ObdenixProject.Package.Type == PackageInfoTypes.UI)
      {
        // The box group is a main group of its own rather than part of publishing, and exists only
        // in UI packages.
        group = @base.AddMainGroup("Loc _General_ObdenixBox", "Loc _General_ObdenixBox",
                      "obdenix", SnippetScope.Both);

        // The box ID is exposed as a string property rather than a method.
        group
        .AddProperty("Loc SnippetsCollection_BoxID", "Loc SnippetsCollection_BoxID",
              "runtime.properties.BoxID", typeof(string));
        // The restart and shutdown samples both show a delay argument of 10. The templates leave
        // that argument empty.
        group
        .AddMethod("Loc _General_RestartObdenixBox", "Loc SnippetsCollection_RestartsTheObdenixBoxWithAnOptionalDelay_Obdenix2Only_",
              "obdenix.restart(", ")",
              "obdenix.restart(10)", ReturnType.Void);
        group
        .AddMethod("Loc _General_ShutdownObdenixBox", "Loc SnippetsCollection_ShutsDownTheObdenixBoxWithAnOptionalDelay_Obdenix2Only_",
               "obdenix.shutdown(", ")",
               "obdenix.shutdown(10)", ReturnType.Void);
        group
        .AddMethod("Loc _General_WriteToLog", "Loc SnippetsCollection_WritesATextIntoTheLogFile_",
               "obdenix.log('", "')",
               "obdenix.log('A problem occurred!')", ReturnType.Void);

        // These cache and cookie entries pass an empty string where other entries pass text to
        // follow the cursor, and they repeat the full call as the sample.
        group
        .AddMethod("Loc SnippetsCollection_ClearBrowserCache", "Loc SnippetsCollection_ClearBrowserCacheTip",
               "obdenix.clearbrowsercache()",
               "",
               "obdenix.clearbrowsercache()",
               ReturnType.Void);
        group
        .AddMethod("Loc SnippetsCollection_ClearBrowserCookies", "Loc SnippetsCollection_ClearBrowserCookiesTip",
               "obdenix.clearbrowsercookies()",
               "",
               "obdenix.clearbrowsercookies()",
               ReturnType.Void);

        // The hub-online entries sit in a subgroup of the box group.
        var cloudGroup = group.AddGroup("Loc SnippetsCollection_ObdenixHubOnline");

        cloudGroup
       .AddMethod("Loc SnippetsCollection_GetCloudConnectioinId", "Loc SnippetsCollection_GetCloudConnectioinIdTip",
              "obdenix.getcloudid()", ReturnType.Void);
        cloudGroup
        .AddMethod("Loc SnippetsCollection_RecreateCloudConnectioinId", "Loc SnippetsCollection_RecreateCloudConnectioinIdTip",
              "obdenix.recreatecloudid()", ReturnType.Void);
        cloudGroup
        .AddMethod("Loc SnippetsCollection_GetCloudConnectionState", "Loc Cloudverbindungsstatus abrufen",
              "obdenix.getcloudstate()", ReturnType.Void);
        // Setting the cloud state is the only entry in this subgroup that takes an argument. Its
        // sample passes false.
        cloudGroup
        .AddMethod("Loc SnippetsCollection_SetCloudConnectionState", "Loc SnippetsCollection_SetCloudConnectionStateTip",
              "obdenix.setcloudstate(", ")",
              "obdenix.setcloudstate(false)", ReturnType.Void);
        cloudGroup
       .AddMethod("Loc SnippetsCollection_GetHubUser", "Loc SnippetsCollection_GetHubUserTip",
              "obdenix.gethubuser()", ReturnType.Void);

        // The proxy subgroup pairs one multi-line setup example from GetProxySnippet with four
        // single-call getters.
        var proxyGroup = group.AddGroup("Loc _General_ProxyServer");

        proxyGroup
        .AddExample("Loc SnippetsCollection_SetBoxProxy", "Loc SnippetsCollection_SetBoxProxy_ToolTop",
                GetProxySnippet());

        proxyGroup
        .AddMethod("Loc SnippetsCollection_GetProxyState", "Loc SnippetsCollection_GetProxyStateTip",
                "obdenix.getproxystate()",
                ReturnType.Void);
        proxyGroup
        .AddMethod("Loc SnippetsCollection_GetProxyAddress", "Loc SnippetsCollection_GetProxyAddress",
                "obdenix.getproxyaddress()", ReturnType.Void);
        proxyGroup
        .AddMethod("Loc SnippetsCollection_GetProxyByPassList", "Loc SnippetsCollection_GetProxyByPassListTip",
                "obdenix.getproxybypasslist()", ReturnType.Void);
        proxyGroup
        .AddMethod("Loc SnippetsCollection_GetProxyBypassLocal", "Loc SnippetsCollection_GetProxyBypassLocalTip",
                "obdenix.getproxybypasslocal()", ReturnType.Void);
      }

      // ---------------------------------------------
      // Visualization
      // ---------------------------------------------
      if (ObdenixProject.Package.Type == PackageInfoTypes.UI)
      {
        // Visualization is also limited to UI packages.
        group = @base.AddMainGroup("Loc _General_Visualization");

        // Added directly to Children with the Intellisense scope and the name runtime, in the same
        // way as the connections node added earlier.
        group.Children.Add(new LuaGroupSnippetNodeItem("Loc _General_Runtime",
           "Loc SnippetsCollection_GetRuntimeValues_",
           "runtime", SnippetScope.Intellisense));

        // The file name and screen count entries are properties rather than calls. One is typed as
        // a string and the other as a number.
        group.AddStringProperty("Loc _General_FileName", "Loc SnippetsCollection_TheNameOfTheCurrentShownScreen_",
                   "runtime.filename", SnippetScope.Both);
        group.AddNumberProperty("Loc _General_ScreenCount", "Loc SnippetsCollection_TheCountOfActivatedScreen_",
                   "runtime.screencount", SnippetScope.Both);

        // The accepted sound names are listed in a trailing Lua comment, which is part of both the
        // template and the sample.
        group.AddMethod("Loc _General_PlaySound_1", "Loc _General_PlaySound_1",
                   "runtime.playsound('", "') -- options: buzzer, confirm, pulse, siren, airhorn, beep", "runtime.playsound('buzzer') -- options: buzzer, confirm, pulse, siren, airhorn, beep",
                   ReturnType.Void);

        group.AddMethod("Loc SnippetsCollection_BringToFront", "Loc SnippetsCollection_BringToFrontDesc",
                   "runtime.bringtofront()", ReturnType.Void);
        group.AddMethod("Loc SnippetsCollection_Minimize", "Loc SnippetsCollection_MinimizeDesc",
                   "runtime.minimize()", ReturnType.Void);
        group.AddMethod("Loc SnippetsCollection_SwitchToWindow", "Loc SnippetsCollection_SwitchToWindowDesc",
                   "runtime.switchtowindow()", ReturnType.Void);
        group.AddMethod("Loc SnippetsCollection_SwitchToFullscreen", "Loc SnippetsCollection_SwitchToFullscreenDesc",
                   "runtime.switchtofullscreen()", ReturnType.Void);

        group.AddMethod("Loc SnippetsCollection_ClearInput", "Loc SnippetsCollection_ClearInputDesc",
                   "obdenix.clearinput()", ReturnType.Void);

        // This group is created detached, with its parent preset, and is attached only if it ends
        // up with entries. The same variable is later reused as a cursor for unrelated subgroups.
        var audioGroup = new LuaGroupSnippetNodeItem("Loc SnippetsCollection_PlayAudio") { ParentNode = @group };

        foreach (var resource in Package.Resources)
        {
          // A resource qualifies only if it is a file resource with a non-empty visible name and
          // its Path does not contain script or parameter code.
          if (resource is FileResourceInfo f && f.VisibleName.IsNotNullOrEmpty()
              && !resource.Path.ContainsScriptOrParameterCode())
          {
            // Lowercasing before taking the extension makes the check case-insensitive. For
            // example, Alarm.MP3 yields .mp3 and is accepted.
            var ext = Path.GetExtension(f.FileName.ToLowerInvariant());
            if (ext is ".mp3" or ".wav")
              audioGroup.AddMethod(ResourcesHelper.GetValue("SnippetsCollection_Play_0__1", resource.VisibleName), "Loc SnippetsCollection_PlayAudioFileFromResources_",
                                      "runtime.playaudio('" + resource.Path + "')", ReturnType.Void);
          }
        }

        // Appending the group after the loop keeps an empty Play Audio group out of the tree when
        // no audio files qualify.
        if (audioGroup.Children.Count > 0)
          group.Children.Add(audioGroup);

        // This property is added after the optional audio group, so it appears after it in the
        // tree.
        group.AddStringProperty("Loc SnippetsCollection_LastErrorMessage", "Loc SnippetsCollection_TheLastOccurredError_",
                   "runtime.lasterrormessage", SnippetScope.Both);

        // From here on, audioGroup only serves as a cursor for the current screen, change screen
        // and popup subgroups. None of these subgroups have anything to do with audio.
        audioGroup = group.AddGroup("Loc SnippetsCollection_CurrentScreen");

        // The current-screen subgroup exposes four read-only runtime properties: the index, name,
        // duration and run count of the screen being shown.
        audioGroup.AddNumberProperty("Loc _General_GetIndex", "Loc SnippetsCollection_TheIndexOfTheCurrentShownScreen_",
                   "runtime.currentscreenindex", SnippetScope.Both);
        audioGroup.AddStringProperty("Loc _General_GetName", "Loc SnippetsCollection_TheNameOfTheCurrentShownScreen_",
                    "runtime.currentscreenname", SnippetScope.Both);
        audioGroup.AddNumberProperty("Loc SnippetsCollection_GetDuration", "Loc SnippetsCollection_TheDurationOfTheCurrentShownScreen_",
                   "runtime.currentscreenduration", SnippetScope.Both);
        audioGroup.AddNumberProperty("Loc SnippetsCollection_GetShownTimes", "Loc SnippetsCollection_TheCountHowOftenThisScreenWasShown_",
                   "runtime.currentscreenruncount", SnippetScope.Both);

        audioGroup = group.AddGroup("Loc _General_ChangeScreen");

        audioGroup.AddMethod("Loc SnippetsCollection_ShowNextScreen", "Loc SnippetsCollection_OpensTheNextScreen_",
                   "runtime.shownextscreen()", ReturnType.Void);
        audioGroup.AddMethod("Loc SnippetsCollection_ShowPreviousScreen", "Loc SnippetsCollection_OpensThePreviousScreen_",
                   "runtime.showpreviousscreen()", ReturnType.Void);
        audioGroup.AddMethod("Loc SnippetsCollection_ShowLastScreen", "Loc SnippetsCollection_ShowLastScreenDesc",
                   "runtime.showlastscreen()", ReturnType.Void);
        // Only the title-based screen switch takes an argument. Its sample names a screen by its
        // title.
        audioGroup.AddMethod("Loc SnippetsCollection_ShowScreenByTitle", "Loc SnippetsCollection_OpensAScreenByTheTitleOfIt_",
                   "runtime.showscreen('", "')",
                   "runtime.showscreen('Screen2')", ReturnType.Void);

        audioGroup = group.AddGroup("Loc SnippetsCollection_PopusNotifications");

        audioGroup.AddMethod("Loc SnippetsCollection_Popup", "Loc SnippetsCollection_ShowsASimpleDialogWithHeaderAndText_",
                   "runtime.showdialog('", "', '')",
                   "runtime.showdialog('Header', 'Text')", ReturnType.Void);
        // This variant with custom answers extends the plain popup with two answer labels and is
        // limited to the ScriptBox scope.
        audioGroup.AddMethod("Loc SnippetsCollection_PopupWithCustomAnswers", "Loc SnippetsCollection_ShowsADialogWithHeader_TextAndCustomAnswers_",
                   "runtime.showdialog('", "', '', '', '')",
                   "runtime.showdialog('Header', 'Text', 'Yes', 'No')",
                   SnippetScope.ScriptBox, ReturnType.Void);
        audioGroup.AddMethod("Loc SnippetsCollection_Notification", "Loc SnippetsCollection_ShowsAPopupNotification_",
                   "runtime.shownotification('", "')",
                   "runtime.shownotification('Hello World!')", ReturnType.Void);
        // The error popup reuses shownotification and adds notifieroptions.forerrormessages(5000)
        // as a second argument.
        audioGroup.AddMethod("Loc _General_Error", "Loc SnippetsCollection_ShowsAPopupErrorMessage_",
                   "runtime.shownotification('", "', notifieroptions.forerrormessages(5000))",
                   "runtime.shownotification('Something went wrong!', notifieroptions.forerrormessages(5000))",
                   ReturnType.Void);
        audioGroup.AddMethod("Loc SnippetsCollection_StartLoadingScreen", "Loc SnippetsCollection_StartShowingALoadingScreen",
                    "runtime.showwaitingui()", ReturnType.Void);
        audioGroup.AddMethod("Loc _General_StopLoadingScreen", "Loc SnippetsCollection_StopShowingALoadingScreen",
                    "runtime.stopwaitingui()", ReturnType.Void);
      }

      // ---------------------------------------------
      // Custom Functions
      // ---------------------------------------------
      var customFunctions = DataHelper.GetFunctionScriptNames(true, Presence.Optional, Presence.Optional);
      // The custom functions group is created only when at least one function script name is
      // returned.
      if (customFunctions.Length > 0)
      {
        group = @base.AddMainGroup("Loc SnippetsCollection_CustomFunctions");

        foreach (var customFunction in customFunctions)
        {
          // This fetches the parameter list together with the function's return type through the
          // out argument. The return type is converted with ToReturnType when the snippet is
          // built.
          var parameters = DataHelper.GetFunctionScriptParameters(customFunction, out var funcReturnType);

          var paramsString = new StringBuilder();

          var counter = 0;
          // At most four parameter names are listed, each followed by a comma and a space. For
          // example, parameters a, b, c, d and e produce the text a, b, c, d, ... before trimming.
          foreach (var parameter in parameters)
          {
            paramsString.Append($"{parameter.ParameterName}, ");

            // The ellipsis is appended as soon as the fourth name has been written, so any
            // function with four or more parameters shows the ellipsis.
            if (++counter >= 4)
            {
              paramsString.Append($"...");
              break;
            }
          }

          // The trim steps remove the last separator. For example, a, b followed by a separator
          // becomes a, b, then a, b, so the call reads f(a, b). A text ending in ... keeps all its
          // commas, and zero parameters give f().
          var snippet = new CustomFunctionSnippetNodeItem(ResourcesHelper.GetValue("_General_Run_0_", customFunction),
            ResourcesHelper.GetValue("_General_RunCustomFunction_0_", customFunction),
            customFunction,
            customFunction + "(" + paramsString.ToString().Trim().TrimEnd(',') + ")",
            funcReturnType.ToReturnType()) { ParentNode = group };
          group.Children.Add(snippet);
        }
      }


      // ---------------------------------------------
      // Custom List Extension Functions
      // ---------------------------------------------
      if (Package.Data.Elements.Any(li => li is CustomListElementInfo))
      {
        // The extension group is created as soon as any custom list exists. It stays empty if no
        // list yields functions or if every lookup fails.
        group = @base.AddMainGroup("Loc SnippetsCollection_ExtensionFunctions");

        foreach (CustomListElementInfo cl in Package.Data.Elements.Where(li => li is CustomListElementInfo))
        {
          try
          {
            // The null-conditional chain yields null when there is no extension manager or no
            // matching definition. In either case the list is skipped without adding a subgroup.
            var funcs = MainWindow.Current.ExtensionManager?.GetCustomListDefinition(cl.CustomListID, true, cl)?.Functions;
            if (funcs is not null && funcs.Count > 0)
            {
              // The insertion prefix data.<list name>. is passed to the group, so every function
              // it holds is reached through the list's data path.
              var extGroup = new GroupSnippetNodeItem(cl.Name + " " + ResourcesHelper.GetValue("_General_Functions_1_2"),
                ResourcesHelper.GetValue("SnippetsCollection_FunctionsOfTheExtension") + " " + cl.ExtensionID + " ", "data." + cl.Name + ".", SnippetScope.Both) { ParentNode = group };
              foreach (var func in funcs)
              {
                // Functions without a usable name are skipped, so the subgroup can end up with
                // fewer entries than funcs.
                if (func.Name.IsNotNullOrWhiteSpace())
                {
                  var returnType = ReturnType.Void;
                  // Only the first return parameter determines the snippet's return type.
                  // Functions with no return parameters stay Void.
                  if (func.ReturnParameters.Count > 0)
                  {
                    if (DataHelper.TryParseExtensionParameter(func.ReturnParameters.First().Type, out var type))
                    {
                      // Enum.TryParse assigns returnType even when parsing fails, leaving the
                      // enum's default value in that case. It also accepts numeric strings.
                      Enum.TryParse<ReturnType>(type, out returnType);
                    }
                  }
                  // The label prefix Run is a literal. When the function has no description, the
                  // fixed text Calls function. is used instead.
                  var funcSnippet = new MethodSnippetNodeItem("Run " + func.Name,
                    func.Description ?? "Calls function.",
                    $"data.{cl.Name}.{func.Name}(",
                    CustomListHelper.CreateSampleCallSnippetAfterCaret(cl.Name, func), CustomListHelper.CreateSampleCall(cl.Name, func),
                    SnippetScope.Both, returnType) { ParentNode = extGroup };
                  extGroup.Children.Add(funcSnippet);
                }
              }
              // The subgroup is attached only after its entries are built, so an exception while
              // building it drops this list's subgroup entirely.
              group.Children.Add(extGroup);
            }
          }
          catch
          {
            // Ignore errors to avoid that this code can cause problems while someone use Intellisense or is open a project etc. 
          }
        }
      }


      // ---------------------------------------------
      // Timerscripts
      // ---------------------------------------------
      var timerScripts = DataHelper.GetGlobalTimerScripts();
      // Timer scripts get a main group only when at least one global timer script exists.
      if (timerScripts.Length > 0)
      {
        var timers = @base.AddMainGroup("Loc _General_TimerScripts");

        foreach (var timerScript in timerScripts)
        {
          // Each timer script name is used both as its group label and as the path segment after
          // timers., so the paths are timers.<name>.isenabled, start() and stop().
          var timer = timers.AddGroup(timerScript);
          timer.AddBooleanProperty("Loc _General_IsEnabled", "Loc SnippetsCollection_TrueIfTheScriptIsCurrentlyRunning_FalseOtherwise_",
                 "timers." + timerScript + ".isenabled", SnippetScope.Both);
          timer.AddMethod("Loc _General_Start", "Loc SnippetsCollection_AktivateTheScriptAndStartExecutingIt_",
                 "timers." + timerScript + ".start()", ReturnType.Void);
          timer.AddMethod("Loc _General_Stop", "Loc SnippetsCollection_DeaktivateTheScriptAndStopExecutingIt_",
                 "timers." + timerScript + ".stop()", ReturnType.Void);
        }
      }

      // Adding the root last means the caller's collection never holds a partly built tree.
      codeSnippets.Add(@base);
    }
  }
}
