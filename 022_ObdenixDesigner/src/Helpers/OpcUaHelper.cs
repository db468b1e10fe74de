/*
 * Provides the static OPC UA helpers behind the designer's connection, certificate and browse
 * dialogs, built on the OPC UA .NET client stack, MoonSharp values and Newtonsoft JSON.
 * Address-space walks all follow the same path: an Opc.Ua.Client.Browser returns
 * ReferenceDescriptions, ConvertExpandedNodeIdToNodeId turns their targets into session-local
 * NodeIds, and session reads fill info objects such as variable, method, argument and
 * node-property records. Received values are turned into plain doubles, strings and bools, or into
 * compact JSON text under the _obdenix_value_ key. The tree-dialog methods share state through an
 * OpcUaContext, which carries the session, browser, browse type, NodeObjectCache and
 * AlreadySelected. BrowseAsync expands a node only while its single child is a placeholder and
 * replaces that child with nodes built by AddReferences. GetSelectedItems later gathers the marked
 * nodes and removes every visited node id from AlreadySelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Opc.Ua.Client;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Utility.JsonConverters;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients.OPCUA;
using Obdenix.Designer.Core.X509Certificates;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;



namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Holds no fields of its own; every method works only on the session, connection or context
    /// objects passed to it.
    /// </summary>
    internal static class OpcUaHelper
    {
        public static CertificateTrustList GetTrustedTrustList(string tempPackageUri)
        {
            // Collects the OPC UA certificates from the TrustedPeople store of the given temporary
            // package and puts them into a trust list.
            return GetCertificateIdentifiers(StoreName.TrustedPeople, tempPackageUri);
        }

        public static CertificateTrustList GetRejectedTrustList(string tempPackageUri)
        {
            // Reads the Disallowed store through the same builder, so these certificates also end
            // up in the TrustedCertificates property of the returned list.
            return GetCertificateIdentifiers(StoreName.Disallowed, tempPackageUri);
        }

        private static CertificateTrustList GetCertificateIdentifiers(StoreName storeName, string tempPackageUri)
        {
            using (var identifiers = new CertificateIdentifierCollection())
            {
                // Each certificate from the helper becomes one CertificateIdentifier, kept in the
                // order the helper returns them.
                var certificates = X509CertificateHelper.GetCertificates(CertificateType.OPCUA, storeName, tempPackageUri);
                foreach (var certificate in certificates)
                {
                    identifiers.Add(new CertificateIdentifier(certificate));
                }

                return new CertificateTrustList()
                {
                    TrustedCertificates = identifiers
                };
            }
        }

        public static string GetCertificateStoreFolderName(OpcUAStoreNames storeName, string tempPackageFolderPath)
        {
            // A null or empty package path throws with a localized message instead of building a
            // relative path.
            if (!tempPackageFolderPath.IsNullOrEmpty())
            {
                // For example, a package folder of C:\Tmp\Pkg and the MY store name give
                // C:\Tmp\Pkg\System\OPCUA\CertificateStores\MY, because the enum value is written
                // through its name.
                return $@"{tempPackageFolderPath}\System\OPCUA\CertificateStores\{storeName}";
            }
            else
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("OpcUAHelper_CannotLocateCertificateFolder_TemporaryPackageFolderPathNotF"));
            }
        }

        public static async Task<byte[]> GetClientCertificateRawDataBySubjectAsync(string subject, string tempPackageFolderPath)
        {
            // Opens the directory store for the application's own (MY) certificates, looks up the
            // subject, and closes the store again before returning.
            var certificateStore = new DirectoryCertificateStore();
            certificateStore.Open(GetCertificateStoreFolderName(OpcUAStoreNames.MY, tempPackageFolderPath), false);
            // ConfigureAwait(false) lets the rest of the method run on a pool thread; nothing
            // after the await touches the UI.
            var list = await certificateStore.FindBySubject(subject).ConfigureAwait(false);
            byte[] rawCertificateData = null;

            // If no certificate matches, or the lookup returns null, the method returns null. If
            // several certificates match, only the raw bytes of the first are returned.
            if (list?.Count > 0)
            {
                rawCertificateData = list[0].RawData;
            }

            certificateStore.Close();
            return rawCertificateData;
        }

        public static string GetName(this ReferenceDescription reference)
        {
            // Prefers the display name text. A DisplayName that exists but has empty text falls
            // through to the browse name, and null comes back only when the reference is null or
            // neither name exists.
            if (reference != null)
            {
                if (reference.DisplayName != null && !reference.DisplayName.Text.IsNullOrEmpty())
                {
                    return reference.DisplayName.Text;
                }

                if (reference.BrowseName != null)
                {
                    return reference.BrowseName.Name;
                }
            }

            return null;
        }

        public static string ToPrefixedIdentifier(NodeId nodeId)
        {
            // Formats the identifier with its type prefix. The namespace index is passed as 0, so
            // no ns= part is written; numeric 85 in any namespace gives i=85.
            if (nodeId != null)
            {
                var idString = new StringBuilder();
                NodeId.Format(idString, nodeId.Identifier, nodeId.IdType, 0);
                return idString.ToString();
            }
            return null;
        }

        /// <summary>
        /// Turns the bare identifier text from ToIdentifierString back into the object a NodeId
        /// expects, based on the identifier type. For example, "42" with Numeric gives 42u, and
        /// opaque identifiers must be Base64 text.
        /// </summary>
        public static object ToIdentifier(string identifier, IdType identifierType)
        {
            object id = null;
            switch (identifierType)
            {
                case IdType.String:
                {
                    id = identifier;
                    break;
                }
                case IdType.Numeric:
                {
                    // Invariant culture makes the digits parse the same under any UI locale.
                    // Negative, too-large or non-numeric text makes uint.Parse throw.
                    id = uint.Parse(identifier, CultureInfo.InvariantCulture);
                    break;
                }
                case IdType.Guid:
                {
                    // Text that is not a valid GUID makes the Guid constructor throw a
                    // FormatException.
                    id = new Guid(identifier);
                    break;
                }
                case IdType.Opaque:
                {
                    id = Convert.FromBase64String(identifier);
                    break;
                }
                default:
                {
                    // Any IdType outside the four handled kinds raises a SwitchExpressionException
                    // carrying that value.
                    throw new SwitchExpressionException(identifierType);
                }
            }

            return id;
        }

        public static string ToIdentifierString(NodeId nodeId)
        {
            // nodeId must not be null. The result has neither a prefix nor a namespace, so string
            // "Pump" and numeric 5 come out as Pump and 5.
            object identifierValue = nodeId.Identifier;
            string nodeIdValue;
            // Opaque byte arrays become Base64 so that ToIdentifier with IdType.Opaque can turn
            // the text back into the same bytes.
            if (identifierValue is byte[] array)
            {
                nodeIdValue = Convert.ToBase64String(array);
            }
            else
            {
                nodeIdValue = identifierValue.ToString();
            }

            return nodeIdValue;
        }

        public static string NodeIdTypeToStringPrefix(IdType type)
        {
            // Supplies the text prefix that belongs in front of an identifier from
            // ToIdentifierString; for example, "s=" plus Motor1 gives s=Motor1.
            string identifierPrefix;

            switch (type)
            {
                case IdType.String:
                {
                    identifierPrefix = "s=";
                    break;
                }
                case IdType.Numeric:
                {
                    identifierPrefix = "i=";
                    break;
                }
                case IdType.Guid:
                {
                    identifierPrefix = "g=";
                    break;
                }
                case IdType.Opaque:
                {
                    identifierPrefix = "b=";
                    break;
                }
                default:
                {
                    throw new SwitchExpressionException(type);
                }
            }

            return identifierPrefix;
        }

        public static bool TryParseNodeId(string value, out NodeId nodeId)
        {
            try
            {
                // Any exception from NodeId.Parse, including malformed or null text, counts as
                // failure. In that case the out value is NodeId.Null and the method returns false.
                nodeId = NodeId.Parse(value);
                return true;
            }
            catch
            {
                // ignored
            }

            nodeId = NodeId.Null;
            return false;
        }

        public static object GetValueFromMessage(object message, OpcUaListElementCommunicationItemInfo communicationItem)
        {
            // Only variable items are converted. Messages for objects, methods and other node
            // classes are returned exactly as they arrived.
            if (communicationItem.NodeClass != NodeClass.Variable)
            {
                return message;
            }

            // A new serializer is built for every call. PlainByteArrayJsonConverter takes over
            // byte arrays that would otherwise use Newtonsoft's default handling.
            var jsonSerializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new PlainByteArrayJsonConverter()
                }
            });

            // Complex items always become compact JSON text, whatever the value rank. The result
            // is the shape {"_obdenix_value_": ...}.
            if (communicationItem.DataType == OpcUaDataType.Complex)
            {
                JToken value;
                if (message is ExtensionObject extensionObject)
                {
                    switch (extensionObject.Encoding)
                    {
                        case ExtensionObjectEncoding.Binary:
                        {
                            // A binary-encoded body is decoded from bytes as UTF-8 text and stored
                            // under "Body".
                            value = new JObject
                            {
                                { "Body", Encoding.UTF8.GetString(extensionObject.Body as byte[]) }
                            };
                            break;
                        }
                        case ExtensionObjectEncoding.EncodeableObject:
                        {
                            // An already decoded structure is serialized from its body object, so
                            // its fields become JSON properties directly.
                            value = JToken.FromObject(extensionObject.Body, jsonSerializer);
                            break;
                        }
                        default:
                        {
                            // Any other encoding is serialized as the whole ExtensionObject,
                            // nested under "extensionObjectBody".
                            value = new JObject
                            {
                                { "extensionObjectBody", JToken.FromObject(extensionObject, jsonSerializer) }
                            };
                            break;
                        }
                    }
                }
                else if (message is XmlElement xmlElement)
                {
                    // Converts the XML to JSON text with the root object omitted, then parses it
                    // back into a token, so it nests as an object and not as a quoted string.
                    value = JToken.Parse(JsonConvert.SerializeXmlNode(xmlElement, Newtonsoft.Json.Formatting.None, true));
                }
                else if (message is JToken token)
                {
                    value = token;
                }
                else
                {
                    value = JToken.FromObject(message, jsonSerializer);
                }

                // Complex values are wrapped under the _obdenix_value_ key as compact JSON text.
                return new JObject
                {
                    { "_obdenix_value_", value }
                }.ToString(Newtonsoft.Json.Formatting.None);
            }

            // ValueRanks.Scalar is -1 and OneOrMoreDimensions is 0, so any other rank goes down
            // this branch, such as 1 for a one-dimensional array. For example, a Number array
            // [1.5,2.5] gives {"_obdenix_value_":[1.5,2.5],"_obdenix_datatype_":n}, where n is the
            // Number element type as an int.
            if (communicationItem.ValueRank != ValueRanks.Scalar && communicationItem.ValueRank != ValueRanks.OneOrMoreDimensions)
            {
                var jValue = JToken.FromObject(message, jsonSerializer);
                return new JObject
                {
                    { "_obdenix_value_", jValue },
                    { "_obdenix_datatype_", (int)ParseDataElementInfoType(communicationItem.DataType) }
                }.ToString(Newtonsoft.Json.Formatting.None);
            }

            if (communicationItem.DataType == OpcUaDataType.Undefined)
            {
                // Items whose type could not be classified are passed on as their ToString text.
                return message.ToString();
            }

            // Number items become doubles, so an Int16 of 5 becomes 5.0. Boolean and String items
            // pass through unchanged.
            return communicationItem.DataType == OpcUaDataType.Number
                ? Convert.ToDouble(message)
                : message;
        }

        /// <summary>
        /// Works like the complex-value path of GetValueFromMessage but needs no item metadata. The
        /// output form is chosen from the runtime type of the message alone.
        /// </summary>
        public static object GetBestFitValueFromMessage(object message)
        {
            var jsonSerializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new PlainByteArrayJsonConverter()
                }
            });

            JToken value;

            switch (message)
            {
                case ExtensionObject extensionObject:
                {
                    switch (extensionObject.Encoding)
                    {
                        case ExtensionObjectEncoding.Binary:
                        {
                            value = new JObject
                            {
                                { "Body", Encoding.UTF8.GetString(extensionObject.Body as byte[]) }
                            };
                            break;
                        }
                        case ExtensionObjectEncoding.EncodeableObject:
                        {
                            value = JToken.FromObject(extensionObject.Body, jsonSerializer);
                            break;
                        }
                        default:
                        {
                            value = new JObject
                            {
                                { "extensionObjectBody", JToken.FromObject(extensionObject, jsonSerializer) }
                            };
                            break;
                        }
                    }

                    break;
                }

                case XmlElement xmlElement:
                {
                    value = JToken.Parse(JsonConvert.SerializeXmlNode(xmlElement, Newtonsoft.Json.Formatting.None, true));
                    break;
                }

                case JToken token:
                {
                    value = token;
                    break;
                }

                default:
                {
                    // Numeric types are checked first. Any integer or floating value becomes a
                    // double, so a byte of 7 is returned as 7.0.
                    if (message.GetType().IsNumericType())
                    {
                        return Convert.ToDouble(message);
                    }

                    // Strings and bools are returned unchanged and are not wrapped in JSON.
                    if (message is string or bool)
                    {
                        return message;
                    }

                    // Every remaining type, such as arrays or DateTime, is serialized with the
                    // byte-array converter before being wrapped.
                    value = JToken.FromObject(message, jsonSerializer);
                    break;
                }
            }

            // Uses the same _obdenix_value_ envelope as GetValueFromMessage, so both kinds of
            // output can be read the same way.
            return new JObject
            {
                { "_obdenix_value_", value }
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static DataElementInfoTypes ParseDataElementInfoType(OpcUaDataType opcDataType, int valueRank = 0)
        {
            // Array ranks map to String because such values travel as JSON text. The default rank
            // of 0 (OneOrMoreDimensions) passes on to the type mapping.
            if (valueRank != ValueRanks.Scalar && valueRank != ValueRanks.OneOrMoreDimensions)
            {
                return DataElementInfoTypes.String;
            }

            // Complex and Undefined also map to String, which leaves only Boolean and Number with
            // types of their own.
            return opcDataType switch
            {
                OpcUaDataType.Undefined => DataElementInfoTypes.String,
                OpcUaDataType.String => DataElementInfoTypes.String,
                OpcUaDataType.Boolean => DataElementInfoTypes.Boolean,
                OpcUaDataType.Number => DataElementInfoTypes.Number,
                OpcUaDataType.Complex => DataElementInfoTypes.String,
                _ => DataElementInfoTypes.String
            };
        }

        public static async Task<bool> ConnectFromDialogAsync(Window dialog, OpcUaConnectionInfo connection, bool askForPermission, bool showResult)
        {
            // If the user declines the confirmation, the method returns false before the existing
            // connection is touched.
            if (askForPermission)
            {
                if (!MessageBoxHelper.Confirm(dialog, ResourcesHelper.GetValue("OpcUAHelper_ToUseTheObjectModelYouFirstNeedToConnectToTheServer_0_DoYouW", "\n\n")))
                {
                    return false;
                }
            }

            // The old client connection is disposed first so that each attempt starts from a fresh
            // initialization. ConfigureAwait(true) keeps the code on the UI thread for the dialogs
            // that follow.
            await connection.DisposeClientConnectionAsync().ConfigureAwait(true);

            // The temporary package folder is the root for both the connection's certificate
            // stores and the trust check below.
            var tempPackageUri = MainWindow.Current.ViewModel.TempPackageFolderPath;

            int connectionTries = 0;
            // Allows at most two passes. The first pass may end with the user trusting the server
            // certificate, and the second pass tries the connection again with that certificate
            // trusted.
            while (connectionTries < 2)
            {
                // Reset on each pass and set only in the catch block below, so a non-null value
                // means the last attempt failed with a service error.
                DirectoryX509Certificate2 serverCert = null;
                var result = await TaskRunner.RunAsync(dialog, ResourcesHelper.GetValue("OpcUAHelper_Connecting"), new Func<CancellationToken, Task>(async cancellationToken =>
                {
                    try
                    {
                        await connection.InitializeConnectionAsync(tempPackageUri, cancellationToken).ConfigureAwait(true);
                    }
                    catch (ServiceResultException srvcRsExc)
                    {
                        // Any ServiceResultException during initialization starts a discovery call
                        // to the configured URL, so that the server's certificate can be offered
                        // to the user.
                        var endpointDescriptionCollection = await GetEndpointsAsync(DiscoveryClient.Create(new Uri(connection.Endpoint.URL)), cancellationToken);
                        // The configured endpoint may not have a server certificate yet, so the
                        // match ignores certificates when either side lacks one.
                        var serverEndpoint = endpointDescriptionCollection.FirstOrDefault(e => CompareEndpointsIgnoringMissingCert(e, connection.Endpoint.GetEndpointDescription()));
                        serverCert = new DirectoryX509Certificate2(serverEndpoint?.ServerCertificate);

                        // Rethrowing as a MessageException makes the TaskRunner result faulted.
                        // That fault is what result.Handle reports if the user does not trust the
                        // certificate.
                        throw new MessageException(ResourcesHelper.GetValue("OpcUAHelper_CouldNotConnect_TheServerCertificateIsNotTrusted_") + "\r\n", srvcRsExc);
                    }
                })).ConfigureAwait(true);

                // The checks run in order and stop at the first false one. A dialog appears only
                // when a certificate was captured and its thumbprint is not already in
                // TrustedPeople.
                if (serverCert != null &&
                    X509CertificateHelper.GetCertificate(CertificateType.OPCUA, StoreName.TrustedPeople, tempPackageUri, serverCert.Thumbprint) == null &&
                    MessageBoxHelper.Confirm(dialog, ResourcesHelper.GetValue("_General_AddTheServerCertificateToTheTrustedCertificates_")))
                {
                    // After trusting, the loop continues, so the next pass reconnects with the
                    // newly trusted certificate.
                    X509CertificateHelper.TrustCertificate(CertificateType.OPCUA, tempPackageUri, serverCert);
                }
                else
                {
                    // Reached after a success, or when nothing can be trusted or the user
                    // declines. The success message appears only for a completed, non-faulted,
                    // non-cancelled run with showResult set.
                    result.Handle(() =>
                    {
                        if (result is { IsFaulted: false, IsCanceled: false, IsCompleted: true } && showResult)
                        {
                            MessageBoxHelper.Show(dialog, ResourcesHelper.GetValue("OpcUAHelper_ConnectionSuccessfull"));
                        }
                    }, true, true, true, false, "", "", null);
                    break;
                }
                connectionTries++;
            }

            // The return value comes from the live client state, not from the task result, so it
            // is also correct after a failed retry.
            return connection?.Client?.IsConnected ?? false;
        }

        /// <summary>
        /// Turns the Begin/End pair of the discovery client into a Task. Cancelling the token
        /// closes the discovery client, which ends the pending call.
        /// </summary>
        public static Task<EndpointDescriptionCollection> GetEndpointsAsync(DiscoveryClient discoveryClient, CancellationToken cancellationToken)
        {
            var cancellationTask = cancellationToken.Register(() =>
            {
                discoveryClient.Close();
            });

            return Task.Factory.FromAsync((callback, state) =>
                {
                    // Asks for the endpoints of the discovery client's own URL, with no request
                    // header, locale or profile filter.
                    return discoveryClient.BeginGetEndpoints(null, discoveryClient.Endpoint.EndpointUrl, null, null, callback, state);
                },
                result =>
                {
                    try
                    {
                        discoveryClient.EndGetEndpoints(result, out var endpoints);
                        // The cancellation registration is disposed only after a successful
                        // EndGetEndpoints call.
                        cancellationTask.Dispose();
                        return endpoints;
                    }
                    catch (ObjectDisposedException objectDisposedException)
                    {
                        // A closed client shows up as ObjectDisposedException, so a cancel yields
                        // an empty collection. Callers then get null from FirstOrDefault instead
                        // of an error.
                        LogHelper.Info(ResourcesHelper.GetValue("OpcUAHelper_OPCUAEndpointDiscoveryHasBeenCanceled_"), objectDisposedException);
                        // discovery was canceled by the user, but not disposed yet.
                        return new EndpointDescriptionCollection();
                    }
                    catch (ServiceResultException exception)
                    {
                        // The user sees the URL together with the server's localized error text,
                        // or the exception message if the server sent no text.
                        throw new MessageException(ResourcesHelper.GetValue("OpcUAHelper_CouldNotFetchOPCUAEndpointsFor_0_Error_1_",
                            discoveryClient.Endpoint.EndpointUrl,
                            exception?.InnerResult?.LocalizedText?.Text ?? exception.Message
                        ));
                    }
                },
                TaskCreationOptions.DenyChildAttach);
        }

        public static bool ContainsMultiDimensionArrayParameter(object value)
        {
            // Returns true only for an ExtensionObject array that decodes to Arguments where some
            // argument has ValueRank above 1. A one-dimensional array argument (rank 1), null or
            // any other value gives false.
            if (value is ExtensionObject[])
            {
                var arguments = ExtensionObject.ToArray(value, typeof(Argument)) as Argument[];
                if (arguments != null)
                {
                    foreach (var argument in arguments)
                    {
                        if (argument.ValueRank > 1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        [Obsolete]
        public static OpcUAListElementMethodParameterInfoCollection ToParameterCollection(object value, ITypeTable typeTree = null)
        {
            // An input that is not an ExtensionObject array gives an empty collection, not null.
            var parameters = new OpcUAListElementMethodParameterInfoCollection();
            if (value is ExtensionObject[])
            {
                var arguments = ExtensionObject.ToArray(value, typeof(Argument)) as Argument[];
                if (arguments != null)
                {
                    foreach (var argument in arguments)
                    {
                        if (typeTree != null)
                        {
                            // When a type tree is supplied, each argument's Value is replaced by
                            // the default value for its data type and rank.
                            argument.Value = TypeInfo.GetDefaultValue(argument.DataType, argument.ValueRank, typeTree);
                        }

                        var builtinType = TypeInfo.GetBuiltInType(argument.DataType);
                        TypeInfo.GetSystemType(builtinType, argument.ValueRank);
                        // The Type text is the built-in type name, for example Double or Int32;
                        // custom structures map to their built-in encoding type.
                        var parameter = new OpcUAListElementMethodParameterInfo
                        {
                            Name = argument.Name,
                            Type = builtinType.ToString() ?? string.Empty,
                            Description = argument.Description.Text
                        };
                        parameters.Add(parameter);
                    }
                }
            }

            return parameters;
        }

        public static async Task<List<OpcUaObjectWithMethods>> GetObjectsWithMethods(OpcUaConnectionInfo connectionInfo, NodeId root = null, int maxDepth = 5, int timeoutSeconds = 30)
        {
            // Returns null when the connection, its session or its live connection is missing, so
            // callers must tell that null apart from an empty list.
            if (connectionInfo?.Client.ClientSession == null)
            {
                return null;
            }

            if (!connectionInfo.Client.IsConnected)
            {
                return null;
            }

            if (root == null)
            {
                root = ObjectIds.ObjectsFolder;
            }

            var session = connectionInfo.Client.ClientSession;
            var objects = new List<OpcUaObjectWithMethods>();
            var visited = new HashSet<string>();
            // The timeout is only checked at the top of each loop pass. When it expires, the walk
            // stops and returns whatever objects it has collected so far.
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));

            // Verwende einen iterativen Ansatz statt Rekursion
            var nodesToProcess = new Stack<(NodeId nodeId, int depth)>();
            // The root starts at depth 0, so with maxDepth 5 nodes at depths 0 through 5 are
            // examined, and depth-6 entries are dropped when popped.
            nodesToProcess.Push((root, 0));

            var objectBrowser = new Opc.Ua.Client.Browser(session)
            {
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences,
                IncludeSubtypes = true,
                ContinueUntilDone = true,
                NodeClassMask = (int)(NodeClass.Object | NodeClass.View)
            };

            var methodBrowser = new Opc.Ua.Client.Browser(session)
            {
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.HasComponent,
                IncludeSubtypes = true,
                ContinueUntilDone = true,
                NodeClassMask = (int)NodeClass.Method
            };

            try
            {
                while (nodesToProcess.Count > 0 && !cancellationTokenSource.Token.IsCancellationRequested)
                {
                    var (currentNodeId, currentDepth) = nodesToProcess.Pop();

                    if (currentNodeId == null || currentDepth > maxDepth)
                    {
                        continue;
                    }

                    // The key combines namespace index and bare identifier; for example,
                    // ns=2;s=Pump becomes "2:Pump". Any node whose key was already seen is
                    // skipped, which stops cycles in the hierarchy.
                    var currentKey = $"{currentNodeId.NamespaceIndex}:{ToIdentifierString(currentNodeId)}";
                    if (!visited.Add(currentKey))
                    {
                        continue;
                    }

                    // Methods are found through HasComponent references. Only nodes with at least
                    // one method produce an entry in the result, but every node still has its
                    // children browsed below.
                    var methodReferences = methodBrowser.Browse(currentNodeId);
                    if (methodReferences != null && methodReferences.Count > 0)
                    {
                        // The display name comes from a full node read and falls back to the
                        // browse name, then to the NodeId text.
                        var node = session.ReadNode(currentNodeId);
                        var objectInfo = new OpcUaObjectWithMethods
                        {
                            ObjectId = currentNodeId,
                            ObjectName = node?.DisplayName?.Text ?? node?.BrowseName?.Name ?? currentNodeId.ToString(),
                            ObjectNamespaceUri = session.NamespaceUris.GetString(currentNodeId.NamespaceIndex)
                        };

                        foreach (var reference in methodReferences)
                        {
                            // A method target that cannot be resolved to a local NodeId is
                            // skipped, and its siblings are still added.
                            var referenceNodeId = ConvertExpandedNodeIdToNodeId(reference.NodeId, session.NamespaceUris);
                            if (referenceNodeId == null)
                            {
                                continue;
                            }

                            // Each method costs one more property browse and at most one read, to
                            // get its argument lists.
                            var (methodInputArguments, methodOutputArguments) = ReadMethodArguments(connectionInfo, referenceNodeId);

                            objectInfo.Methods.Add(new OpcUaMethodInfo
                            {
                                MethodId = referenceNodeId,
                                MethodName = GetName(reference) ?? reference.BrowseName?.Name ?? referenceNodeId.ToString(),
                                MethodNamespaceUri = session.NamespaceUris.GetString(referenceNodeId.NamespaceIndex),
                                InputArguments = methodInputArguments,
                                OutputArguments = methodOutputArguments
                            });
                        }

                        objects.Add(objectInfo);
                    }

                    // Browse für CHILDREN zum Stack hinzufügen
                    var childReferences = objectBrowser.Browse(currentNodeId);
                    // Only Object and View children go on the stack, so variables and methods are
                    // never descended into.
                    if (childReferences != null && childReferences.Count > 0)
                    {
                        foreach (var childReference in childReferences)
                        {
                            if (childReference.NodeClass == NodeClass.Object ||
                                childReference.NodeClass == NodeClass.View)
                            {
                                var childNodeId = ConvertExpandedNodeIdToNodeId(childReference.NodeId, session.NamespaceUris);
                                if (childNodeId != null)
                                {
                                    // The stack is last-in first-out, so the last child pushed is
                                    // explored first, and results follow a depth-first order.
                                    nodesToProcess.Push((childNodeId, currentDepth + 1));
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A timeout is logged as information, and the partial list is still returned.
                LogHelper.Info($"GetObjectsWithMethods timed out after {timeoutSeconds} seconds");
            }

            return objects;
        }

        /// <summary>
        /// Walks the address space synchronously, with no timeout, bounded by maxDepth and the
        /// visited set. Each variable reached through a reference is recorded with a
        /// slash-separated display-name path. Objects are pushed for deeper browsing, while
        /// variables are not descended into.
        /// </summary>
        public static List<OpcUaVariableInfo> GetAllVariables(OpcUaConnectionInfo connectionInfo, NodeId rootNodeId = null, int maxDepth = 15)
        {
            if (connectionInfo?.Client?.ClientSession == null)
            {
                return null;
            }

            if (!connectionInfo.Client.IsConnected)
            {
                return null;
            }

            if (rootNodeId == null)
            {
                rootNodeId = ObjectIds.ObjectsFolder;
            }

            var session = connectionInfo.Client.ClientSession;
            var variables = new List<OpcUaVariableInfo>();

            // Create a browser for traversing the address space
            var browser = new Opc.Ua.Client.Browser(session)
            {
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences,
                IncludeSubtypes = true,
                ContinueUntilDone = true,
                NodeClassMask = (int)(NodeClass.Variable | NodeClass.Object)
            };

            // Stack-based approach (like GetObjectsWithMethods)
            var nodesToProcess = new Stack<(NodeId nodeId, string currentPath, int depth)>();
            // The root path is empty, so first-level names have no leading slash; a variable
            // ServerStatus under the Server object gets the path Server/ServerStatus.
            nodesToProcess.Push((rootNodeId, "", 0));
            var visited = new HashSet<string>();

            while (nodesToProcess.Count > 0)
            {
                var (currentNodeId, currentPath, currentDepth) = nodesToProcess.Pop();
                if (currentNodeId == null || currentDepth > maxDepth)
                {
                    continue;
                }

                var currentKey = $"{currentNodeId.NamespaceIndex}:{ToIdentifierString(currentNodeId)}";
                // Uses the same namespace-and-identifier key as GetObjectsWithMethods to skip
                // nodes that are reached twice.
                if (!visited.Add(currentKey))
                {
                    continue;
                }

                try
                {
                    var nodeReferences = browser.Browse(currentNodeId);
                    // An empty or null browse result moves straight on to the next node on the
                    // stack.
                    if (nodeReferences == null || nodeReferences.Count == 0)
                    {
                        continue;
                    }

                    foreach (var reference in nodeReferences)
                    {
                        var referenceNodeId = ConvertExpandedNodeIdToNodeId(reference.NodeId, session.NamespaceUris);
                        if (referenceNodeId == null)
                        {
                            continue;
                        }

                        // Names fall back from display name to browse name and finally to the
                        // literal Unknown. Two siblings with the same name therefore share a path.
                        var displayName = GetName(reference) ?? reference.BrowseName?.Name ?? "Unknown";
                        var newPath = string.IsNullOrEmpty(currentPath) ? displayName : currentPath + "/" + displayName;

                        if (reference.NodeClass == NodeClass.Variable)
                        {
                            try
                            {
                                // The node read supplies DataType and ValueRank. A second read
                                // below fetches the current value, with timestamps left out.
                                if (session.ReadNode(referenceNodeId) is VariableNode variableNode)
                                {
                                    var readValue = new ReadValueId
                                    {
                                        NodeId = referenceNodeId,
                                        AttributeId = Attributes.Value
                                    };
                                    var readValueIdCollection = new ReadValueIdCollection { readValue };
                                    session.Read(null, 0, TimestampsToReturn.Neither, readValueIdCollection, out var values, out _);
                                    // Classifying the type may browse up the type hierarchy, so a
                                    // custom type costs extra round trips.
                                    var dataType = ConvertDataTypeToColumnDataType(connectionInfo.Client, variableNode.DataType);
                                    var variableInfo = new OpcUaVariableInfo
                                    {
                                        NodeId = referenceNodeId,
                                        Name = displayName,
                                        FullPath = newPath,
                                        NamespaceUri = session.NamespaceUris.GetString(referenceNodeId.NamespaceIndex),
                                        DataType = dataType,
                                        DataTypeString = TypeInfo.GetBuiltInType(variableNode.DataType).ToString(),
                                        ValueRank = variableNode.ValueRank,
                                        CurrentValue = values?.Count > 0 ? values[0].Value : null
                                    };
                                    variables.Add(variableInfo);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error on one variable is logged with its path, and its
                                // siblings are still processed.
                                LogHelper.Error("Error reading variable " + newPath, ex);
                            }
                        }
                        else if (reference.NodeClass == NodeClass.Object)
                        {
                            // Objects carry their path down, so their descendants get that path as
                            // a prefix.
                            nodesToProcess.Push((referenceNodeId, newPath, currentDepth + 1));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error while browsing a node is logged, and the walk carries on with the
                    // rest of the stack.
                    LogHelper.Error($"Error browsing node at depth {currentDepth}", ex);
                }
            }

            return variables;
        }

        private static (List<OpcUaArgumentInfo>, List<OpcUaArgumentInfo>) ReadMethodArguments(OpcUaConnectionInfo connectionInfo, NodeId methodId)
        {
            // Without a session or a method id, two empty lists are returned.
            var session = connectionInfo?.Client?.ClientSession;
            if (session == null || methodId == null)
            {
                return ([], []);
            }
            
            // Only HasProperty references to variables are looked at. That is where the standard
            // InputArguments and OutputArguments properties of a method live.
            var objectBrowser = new Opc.Ua.Client.Browser(session)
            {
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.HasProperty,
                IncludeSubtypes = true,
                ContinueUntilDone = true,
                NodeClassMask = (int)NodeClass.Variable,
                ResultMask = (uint)BrowseResultMask.All
            };
            
            var list = objectBrowser.Browse(methodId);
            if (list == null)
            {
                list = [];
            }

            NodeId inputArgumentsNodeId = null;
            NodeId outputArgumentsNodeId = null;

            foreach (var refItem in list)
            {
                var nameStr = refItem.BrowseName?.Name;
                // Names must match exactly, with case counted. The first match of each name is
                // kept, and the loop stops once both are found.
                if (inputArgumentsNodeId == null && string.Equals(nameStr, "InputArguments", StringComparison.Ordinal))
                {
                    inputArgumentsNodeId = ConvertExpandedNodeIdToNodeId(refItem.NodeId, session.NamespaceUris);
                }

                if (outputArgumentsNodeId == null && string.Equals(nameStr, "OutputArguments", StringComparison.Ordinal))
                {
                    outputArgumentsNodeId = ConvertExpandedNodeIdToNodeId(refItem.NodeId, session.NamespaceUris);
                }

                if (inputArgumentsNodeId != null && outputArgumentsNodeId != null)
                {
                    break;
                }
            }

            if (inputArgumentsNodeId == null && outputArgumentsNodeId == null)
            {
                // A method with neither property has no arguments and gets two empty lists, with
                // no read sent.
                return ([], []);
            }

            // Input is always added before output. The index walk after the read depends on that
            // order.
            var readArgumentsNodesToRead = new ReadValueIdCollection();
            if (inputArgumentsNodeId != null)
            {
                readArgumentsNodesToRead.Add(new ReadValueId
                {
                    NodeId = inputArgumentsNodeId,
                    AttributeId = Attributes.Value
                });
            }
            if (outputArgumentsNodeId != null)
            {
                readArgumentsNodesToRead.Add(new ReadValueId
                {
                    NodeId = outputArgumentsNodeId,
                    AttributeId = Attributes.Value
                });
            }

            session.Read(null, 0, TimestampsToReturn.Neither, readArgumentsNodesToRead, out var values, out _);

            var inputArgumentsValue = (object)null;
            var outputArgumentsValue = (object)null;

            // With only an output property, a single value is read, and values[0] goes to the
            // output arguments.
            var valueIdx = 0;
            if (inputArgumentsNodeId != null)
            {
                inputArgumentsValue = values[valueIdx].Value;
                valueIdx++;
            }
            if (outputArgumentsNodeId != null)
            {
                outputArgumentsValue = values[valueIdx].Value;
                valueIdx++;
            }
            
            return (
                ParseArgumentArray(inputArgumentsValue),
                ParseArgumentArray(outputArgumentsValue)
            );
        }

        /// <summary>
        /// Any value that is not an ExtensionObject array, null included, gives an empty list.
        /// </summary>
        private static List<OpcUaArgumentInfo> ParseArgumentArray(object value)
        {
            var variables = new List<OpcUaArgumentInfo>();

            if (value is ExtensionObject[] extensionObjectArray)
            {
                if (ExtensionObject.ToArray(extensionObjectArray, typeof(Argument)) is Argument[] arguments)
                {
                    foreach (var arg in arguments)
                    {
                        variables.Add(new OpcUaArgumentInfo
                        {
                            Name = arg.Name,
                            DataTypeId = arg.DataType,
                            DataType = TypeInfo.GetBuiltInType(arg.DataType).ToString(),
                            ValueRank = arg.ValueRank,
                            Description = arg.Description?.Text,
                        });
                    }
                }
            }

            return variables;
        }

        public static Type GetArrayTypeFromFirstItem(object value, Type defaultType)
        {
            // Only the first item is looked at. When the value is null, the first item is null or
            // not a MoonSharp value, the default type is returned.
            if (value != null)
            {
                var expectedItem = CollectionHelper.GetItem(value, 0);
                if (expectedItem != null)
                {
                    if (expectedItem is DynValue scriptValue)
                    {
                        if (scriptValue.Type == DataType.String)
                        {
                            return typeof(string);
                        }
                        if (scriptValue.Type == DataType.Number)
                        {
                            // Lua numbers are always doubles, so the result is double even for
                            // whole numbers.
                            return typeof(double);
                        }
                        if (scriptValue.Type == DataType.Boolean)
                        {
                            return typeof(bool);
                        }
                        if (scriptValue.Type == DataType.UserData && scriptValue.UserData.Object != null)
                        {
                            return scriptValue.UserData.Object.GetType();
                        }
                        // Other script types, such as tables, functions or nil, cannot set an
                        // element type and raise a script error.
                        throw new ScriptRuntimeException($"First item value of array is not of valid type ({scriptValue.Type})");
                    }
                }
            }

            return defaultType;
        }

        /// <summary>
        /// Builds a CLR array of arrayType from script values; a null arrayType or one that is not
        /// an array gives null. A null values array gives an empty array of that type.
        /// </summary>
        public static object ConvertToSystemTypeArray(Type arrayType, DynValue[] values)
        {
            if (arrayType != null && arrayType.IsArray)
            {
                var elementType = arrayType.GetElementType();
                var result = (IList)Activator.CreateInstance(arrayType, values?.Length ?? 0);

                for (int i = 0; i < result.Count; i++)
                {
                    object val;

                    // Each value must first become a primitive CLR value. A value that cannot
                    // raises a script error that names no index.
                    if (!values[i].TryConvertToPrimitiveValue(out val))
                    {
                        throw new ScriptRuntimeException("unable to convert value (no primitive type)");
                    }

                    try
                    {
                        // Convert.ChangeType does the narrowing; for example, 2.6 becomes 3 when
                        // the element type is int.
                        result[i] = Convert.ChangeType(val, elementType);
                    }
                    catch
                    {
                        // Overflow or format errors are turned into a script error so that the
                        // script gets a readable failure.
                        throw new ScriptRuntimeException("unable to convert value");
                    }
                }

                return result;
            }

            return null;
        }

        public static string ToTypeWithoutNamespace(string typeName)
        {
            // For example, "Opc.Ua.Argument" gives "Argument". A null name yields a one-element
            // array holding null, so the method returns "?".
            var splitted = typeName?.Split('.') ?? new string[1];
            return splitted[splitted.Length - 1] ?? "?";
        }

        public static OpcUaDataType ConvertDataTypeToColumnDataType(OpcUaDataClient client, NodeId typeId)
        {
            // Checking the built-in type first handles standard types directly; for example, i=6
            // (Int32) maps to Number.
            try
            {
                BuiltInType builtInType = DataTypes.GetBuiltInType(typeId);
                if (builtInType == BuiltInType.Boolean)
                {
                    return OpcUaDataType.Boolean;
                }
                // Every integer and floating built-in type, plus the abstract Number and Integer
                // kinds, counts as Number.
                if (builtInType is BuiltInType.Number or BuiltInType.Byte or BuiltInType.Double or BuiltInType.Float or BuiltInType.Int16 or
                    BuiltInType.Int32 or BuiltInType.Int64 or BuiltInType.Integer or BuiltInType.SByte or BuiltInType.UInt16 or BuiltInType.UInt32 or
                    BuiltInType.UInt64 or BuiltInType.UInteger)
                {
                    return OpcUaDataType.Number;
                }
                // Structures (ExtensionObject) and XML map to Complex, which GetValueFromMessage
                // turns into JSON.
                if (builtInType is BuiltInType.ExtensionObject or BuiltInType.XmlElement)
                {
                    return OpcUaDataType.Complex;
                }
                if (builtInType == BuiltInType.String)
                {
                    return OpcUaDataType.String;
                }
            }
            catch
            {
                //   ignored
            }

            try
            {
                // Identifiers that are not numeric become uint.MaxValue, so they can never equal a
                // standard data type id in the checks below.
                var typeIdentifier = typeId.Identifier as uint? ?? uint.MaxValue;
                if (typeId.NamespaceIndex == 0 && typeIdentifier == DataTypes.Boolean)
                {
                    return OpcUaDataType.Boolean;
                }
                if (typeId.NamespaceIndex == 0 && typeIdentifier == DataTypes.Number)
                {
                    return OpcUaDataType.Number;
                }

                if (client == null)
                {
                    // The hierarchy walk needs a session. A null client raises an error that the
                    // catch below turns into Undefined.
                    throw new ArgumentNullException(nameof(client));
                }

                // The walk follows inverse references upward from the type. A custom subtype of
                // Double reaches Double first, which is not checked here, and then Number, which
                // returns Number.
                var browser = new Opc.Ua.Client.Browser(client.ClientSession)
                {
                    BrowseDirection = BrowseDirection.Inverse
                };

                var nextTypeIds = browser.Browse(typeId);
                // Each pass browses the inverse references of every node found in the previous
                // pass. The walk ends when a pass finds nothing new.
                while (nextTypeIds.Any())
                {
                    var nextTypeIdCollection = new ReferenceDescriptionCollection();
                    foreach (var nodeReference in nextTypeIds)
                    {
                        var identifier = nodeReference.NodeId.Identifier as uint? ?? uint.MaxValue;
                        if (nodeReference.NodeId.NamespaceIndex == 0 && identifier == DataTypes.Boolean)
                        {
                            return OpcUaDataType.Boolean;
                        }
                        if (nodeReference.NodeId.NamespaceIndex == 0 && identifier == DataTypes.Number)
                        {
                            return OpcUaDataType.Number;
                        }
                        if (nodeReference.NodeId.NamespaceIndex == 0 && identifier == DataTypes.String)
                        {
                            return OpcUaDataType.String;
                        }
                        if (nodeReference.NodeId.NamespaceIndex == 0)
                        {
                            if (identifier == DataTypes.Structure || identifier == DataTypes.XmlElement)
                            {
                                return OpcUaDataType.Complex;
                            }
                        }

                        if (nodeReference.NodeId.NamespaceIndex != 0 || identifier != DataTypes.BaseDataType ||
                            !nodeReference.NodeId.Identifier.Equals(Opc.Ua.ObjectIds.DataTypesFolder))
                        {
                            nextTypeIdCollection.AddRange(browser.Browse(ConvertExpandedNodeIdToNodeId(nodeReference.NodeId, client.ClientSession.NamespaceUris)));
                        }
                    }

                    // The next pass uses the references collected in this one, so the search goes
                    // up one level at a time.
                    nextTypeIds = nextTypeIdCollection;
                }
            }
            catch
            {
                //   ignored
            }

            // Reached when no known base type was found or any step failed.
            return OpcUaDataType.Undefined;
        }

        /// <summary>
        /// Walks the tree recursively, parent before children. Each marked node becomes an
        /// OpcUaNodeData that describes it and its parent object, and every visited node id is
        /// removed from context.AlreadySelected.
        /// </summary>
        public static IEnumerable<OpcUaNodeData> GetSelectedItems(OpcUaContext context, TreeViewObjectNode item)
        {
            var list = new List<OpcUaNodeData>();
            if (item != null)
            {
                if (item.IsMarked)
                {
                    var reference = item.Reference;
                    if (reference != null)
                    {
                        var session = context?.Session;
                        var browseType = context?.BrowseType;
                        // NodeClass defaults to Variable and is corrected below. ObjectId and its
                        // namespace come from the parent's reference, so every marked item needs a
                        // parent with a reference.
                        var content = new OpcUaNodeData
                        {
                            Name = item.Name,
                            Path = item.GetNameAsPathNotation(),
                            NodeClass = NodeClass.Variable,
                            NodeId = ConvertExpandedNodeIdToNodeId(reference.NodeId, session?.NamespaceUris),
                            Identifier = ToPrefixedIdentifier(ConvertExpandedNodeIdToNodeId(reference.NodeId, session?.NamespaceUris)),
                            NamespaceUri = session.NamespaceUris.GetString(reference.NodeId.NamespaceIndex),
                            DisplayName = reference.DisplayName.Text,
                            ObjectId = ConvertExpandedNodeIdToNodeId(item.Parent.Reference.NodeId, session?.NamespaceUris),
                            ObjectIdentifier = ToPrefixedIdentifier(ConvertExpandedNodeIdToNodeId(item.Parent.Reference.NodeId, session?.NamespaceUris)),
                            ObjectNamespaceUri = session.NamespaceUris.GetString(ConvertExpandedNodeIdToNodeId(item.Parent.Reference.NodeId, session?.NamespaceUris).NamespaceIndex)
                        };
                        if (reference.NodeClass == NodeClass.Object)
                        {
                            content.NodeClass = NodeClass.Object;
                        }
                        // Variables need one more node read, to classify DataType and record
                        // ValueRank.
                        if (reference.NodeClass == NodeClass.Variable)
                        {
                            var nodeId = ConvertExpandedNodeIdToNodeId(reference.NodeId, context.Session.NamespaceUris);
                            var variableInfo = context.Client.ReadNode(nodeId) as VariableNode;
                            content.DataType = ConvertDataTypeToColumnDataType(context.Client, variableInfo.DataType);
                            content.ValueRank = variableInfo.ValueRank;
                        }
                        else if (browseType == SelectOpcUaObjectModelNodeDialogBrowseType.OnlyMethods && reference.NodeClass == NodeClass.Method)
                        {
                            var nodeProperties = GetNodeProperties(context, content.NodeId);
                            var inputArguments = nodeProperties?.FirstOrDefault((p) => p.Name.Equals("InputArguments", StringComparison.InvariantCulture))?.Value;
                            // The parameter collections are filled only when no argument has two
                            // or more dimensions; otherwise they stay at their initial value.
                            if (!ContainsMultiDimensionArrayParameter(inputArguments))
                            {
                                content.MethodInputParameters = ToParameterCollection(inputArguments, session.TypeTree);
                            }
                            var outputArguments = nodeProperties?.FirstOrDefault((p) => p.Name.Equals("OutputArguments", StringComparison.InvariantCulture))?.Value;
                            if (!ContainsMultiDimensionArrayParameter(outputArguments))
                            {
                                content.MethodOutputParameters = ToParameterCollection(outputArguments, session.TypeTree);
                            }
                        }
                        list.Add(content);
                    }
                }

                // Runs for every visited item, marked or not, so the ids left in AlreadySelected
                // afterwards are those not found in this subtree.
                var itemReference = item.Reference;
                if (itemReference != null)
                {
                    var contextSession = context?.Session;
                    var itemNodeId = ConvertExpandedNodeIdToNodeId(itemReference.NodeId, contextSession?.NamespaceUris);
                    if (context.AlreadySelected.Contains(itemNodeId))
                    {
                        context.AlreadySelected.Remove(itemNodeId);
                    }
                }

                // Children's results are added after the parent's, which gives a depth-first,
                // pre-order list.
                if (item.Children != null)
                {
                    foreach (var child in item.Children)
                    {
                        foreach (var childData in GetSelectedItems(context, child))
                        {
                            list.Add(childData);
                        }
                    }
                }
            }

            return list;
        }

        public static bool IsItemSelected(TreeViewObjectNode item)
        {
            // Returns true as soon as the item or any descendant is marked; a null item gives
            // false.
            if (item != null)
            {
                if (item.IsMarked)
                {
                    return true;
                }

                if (item.Children != null)
                {
                    foreach (var child in item.Children)
                    {
                        if (IsItemSelected(child))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static bool IsItemValidForBrowseType(SelectOpcUaObjectModelNodeDialogBrowseType browseType, ReferenceDescription reference, OpcUaContext context, OpcUANodeObject nodeObject = null)
        {
            // A null reference or one with a null target is never valid, whatever the browse type.
            if (reference != null && reference.NodeId != null && !reference.NodeId.IsNull)
            {
                if (browseType == SelectOpcUaObjectModelNodeDialogBrowseType.OnlyVariables)
                {
                    return reference.NodeClass == NodeClass.Variable;
                }

                if (browseType == SelectOpcUaObjectModelNodeDialogBrowseType.OnlyObjects)
                {
                    if (nodeObject == null)
                    {
                        // GetNodeObject adds no attributes itself, so EventNotifier is found only
                        // if attributes were already added to the cached object.
                        nodeObject = GetNodeObject(context, ConvertExpandedNodeIdToNodeId(reference.NodeId, context?.Session?.NamespaceUris));
                    }

                    if (reference.NodeClass == NodeClass.Object && nodeObject != null)
                    {
                        var nodePropertyEventNotifier = nodeObject["EventNotifier"];
                        if (nodePropertyEventNotifier != null)
                        {
                            var eventNotifierValue = nodePropertyEventNotifier.Value;
                            if (eventNotifierValue is byte)
                            {
                                var eventNotifierByte = (byte)eventNotifierValue;
                                // The whole byte is compared with 1. A notifier of 1 passes, while
                                // 5 (events plus history read) does not.
                                if (eventNotifierByte == 1)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                if (browseType == SelectOpcUaObjectModelNodeDialogBrowseType.OnlyMethods)
                {
                    return reference.NodeClass == NodeClass.Method;
                }

                // In the two combined modes every variable passes. Objects need the same
                // EventNotifier check as in OnlyObjects.
                if (browseType == SelectOpcUaObjectModelNodeDialogBrowseType.VariablesAndObjects || browseType == SelectOpcUaObjectModelNodeDialogBrowseType.ObjectsAndMethods)
                {
                    if (nodeObject == null)
                    {
                        nodeObject = GetNodeObject(context, ConvertExpandedNodeIdToNodeId(reference.NodeId, context?.Session?.NamespaceUris));
                    }

                    if (reference.NodeClass == NodeClass.Variable)
                    {
                        return true;
                    }

                    if (reference.NodeClass == NodeClass.Object && nodeObject != null)
                    {
                        var nodePropertyEventNotifier = nodeObject["EventNotifier"];
                        if (nodePropertyEventNotifier != null)
                        {
                            var eventNotifierValue = nodePropertyEventNotifier.Value;
                            if (eventNotifierValue is byte)
                            {
                                var eventNotifierByte = (byte)eventNotifierValue;
                                if (eventNotifierByte == 1)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // OnlyObjects ends here when its check fails, because no later branch matches that
            // browse type.
            return false;
        }

        /// <summary>
        /// Validation stops at the first marked method whose input or output arguments include an
        /// argument with two or more dimensions. An error box is shown and false is returned.
        /// </summary>
        [Obsolete]
        public static bool ValidateSelectedItems(OpcUaContext context, TreeViewObjectNode item)
        {
            if (item != null)
            {
                if (item.IsMarked)
                {
                    var reference = item.Reference;
                    if (reference != null)
                    {
                        var dialog = context.Window;
                        var browseType = context?.BrowseType;
                        var nodeId = ConvertExpandedNodeIdToNodeId(reference.NodeId, context.Client?.ClientSession?.NamespaceUris);
                        if (browseType == SelectOpcUaObjectModelNodeDialogBrowseType.OnlyMethods && reference.NodeClass == NodeClass.Method)
                        {
                            var nodeProperties = GetNodeProperties(context, nodeId);
                            if (ContainsMultiDimensionArrayParameter(nodeProperties?.FirstOrDefault((p) => p.Name.Equals("InputArguments", StringComparison.InvariantCulture))?.Value))
                            {
                                MessageBoxHelper.ShowError(dialog, ResourcesHelper.GetValue("OpcUAHelper_TheSelectedMethodContainsAtLeastOneMulti_dimensionalArrayAsI"));
                                return false;
                            }
                            if (ContainsMultiDimensionArrayParameter(nodeProperties?.FirstOrDefault((p) => p.Name.Equals("OutputArguments", StringComparison.InvariantCulture))?.Value))
                            {
                                MessageBoxHelper.ShowError(dialog, ResourcesHelper.GetValue("OpcUAHelper_TheSelectedMethodContainsAtLeastOneMulti_dimensionalArrayAsO"));
                                return false;
                            }
                        }
                    }
                }

                if (item.Children != null)
                {
                    foreach (var child in item.Children)
                    {
                        if (!ValidateSelectedItems(context, child))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public static async Task BrowseAsync(OpcUaContext context, TreeViewObjectNode node)
        {
            // Expands a node only while its single child is the placeholder, so a node that
            // already holds real children is not browsed again.
            if (node == null || node.Children.Count != 1 || node.Children[0].Type != TreeViewObjectNodeTypes.Placeholder)
            {
                return;
            }

            var reference = node.Reference;
            if (reference == null || reference.NodeId == null || reference.NodeId.IsNull)
            {
                return;
            }

            // A disconnected client shows an error, and the placeholder stays so the user can try
            // again.
            if (!context.Client.IsConnected)
            {
                MessageBoxHelper.ShowError(context.Window, ResourcesHelper.GetValue("_General_UnableToReconnectToOPCServer_YouMayRetryLaterAgain_"));
                return;
            }

            // The browse and the filtering run on a pool thread so that the dialog stays
            // responsive.
            await Task.Run(() =>
            {
                try
                {
                    var references = context.Browser.Browse(ConvertExpandedNodeIdToNodeId(node.Reference.NodeId, context.Session?.NamespaceUris));
                    var list = AddReferences(context, node, references);
                    
                    // Children are replaced on the window's dispatcher because the tree's
                    // collections belong to the UI thread.
                    context.Window.Dispatcher.Invoke(() =>
                    {
                        node.Children.Clear();
                        foreach (var item in list)
                        {
                            item.Parent = node;
                            node.Children.Add(item);
                        }
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }
                catch (Exception exception)
                {
                    // Browse errors are reported from the background thread, and the node keeps
                    // its placeholder.
                    MessageBoxHelper.ShowError(context.Window, exception);
                }
            }).ConfigureAwait(false);
        }

        public static List<TreeViewObjectNode> AddReferences(OpcUaContext context, TreeViewObjectNode parent, ReferenceDescriptionCollection references)
        {
            var list = new List<TreeViewObjectNode>();
            foreach (var referenceDescription in references)
            {
                // OnlyMethods keeps objects and methods, OnlyVariables keeps objects and
                // variables, and every other mode keeps objects, variables and views, so objects
                // can always be expanded further.
                if (context.BrowseType == SelectOpcUaObjectModelNodeDialogBrowseType.OnlyMethods)
                {
                    if (referenceDescription.NodeClass != NodeClass.Object && referenceDescription.NodeClass != NodeClass.Method)
                    {
                        continue;
                    }
                }
                else if (context.BrowseType == SelectOpcUaObjectModelNodeDialogBrowseType.OnlyVariables)
                {
                    if (referenceDescription.NodeClass != NodeClass.Object && referenceDescription.NodeClass != NodeClass.Variable)
                    {
                        continue;
                    }
                }
                else if (referenceDescription.NodeClass != NodeClass.Object && referenceDescription.NodeClass != NodeClass.Variable && referenceDescription.NodeClass !=
                    NodeClass.View)
                {
                    continue;
                }

                // Each check in this chain shows a warning and drops the reference. Only a
                // reference that passes all of them reaches the final branch.
                if (referenceDescription.ReferenceTypeId.IsNullNodeId)
                {
                    MessageBoxHelper.ShowWarning(context.Window, $"Reference {referenceDescription.DisplayName} has NULL reference type ID.");
                }
                else if (context.Session.NodeCache.Find(referenceDescription.ReferenceTypeId) is not
                         ReferenceTypeNode referenceTypeNode)
                {
                    MessageBoxHelper.ShowWarning(context.Window, $"Reference {referenceDescription.DisplayName} has invalid reference type ID.");
                }
                else if ((context.Browser.BrowseDirection == BrowseDirection.Forward && !referenceDescription.IsForward) ||
                         (context.Browser.BrowseDirection == BrowseDirection.Inverse && referenceDescription.IsForward))
                {
                    MessageBoxHelper.ShowWarning(context.Window,
                        $"Reference's IsForward value is: {referenceDescription.IsForward}, but the browse direction is: {context.Browser.BrowseDirection}; for reference {referenceDescription.DisplayName}.");
                }
                else if (referenceDescription.NodeId == null || referenceDescription.NodeId.IsNull)
                {
                    MessageBoxHelper.ShowWarning(context.Window, $"The node id of the reference {referenceDescription.DisplayName} is NULL.");
                }
                else if (referenceDescription.BrowseName == null || referenceDescription.BrowseName.Name == null)
                {
                    MessageBoxHelper.ShowWarning(context.Window, $"Browse name is empty for reference {referenceDescription.DisplayName}.");
                }
                else if (!Enum.IsDefined(typeof(NodeClass), referenceDescription.NodeClass) || referenceDescription.NodeClass == NodeClass.Unspecified)
                {
                    MessageBoxHelper.ShowWarning(context.Window, $"Node class is an unknown or unspecified value, for reference {referenceDescription.DisplayName}.");
                }
                else
                {
                    var nodeClassMask = context.Browser.NodeClassMask;
                    // A missing type definition counts as an error only when the browser's class
                    // mask is neither 0 nor 255.
                    if (nodeClassMask != (uint)NodeClass.Unspecified && nodeClassMask != 255 &&
                        (referenceDescription.TypeDefinition == null || referenceDescription.TypeDefinition.IsNull))
                    {
                        MessageBoxHelper.ShowWarning(context.Window, $"Type definition is NULL for reference {referenceDescription.DisplayName}.");
                    }
                    else
                    {
                        var alreadyAdded = false;
                        foreach (var child in parent.Children)
                        {
                            // A reference whose target already appears among the parent's children
                            // is skipped, which keeps duplicates out when the same target is
                            // returned twice.
                            if (child.Reference != null && child.Reference.NodeId == referenceDescription.NodeId)
                            {
                                alreadyAdded = true;
                                break;
                            }
                        }

                        if (!alreadyAdded)
                        {
                            var node = TreeViewObjectNode.Create(parent, referenceDescription, context);
                            var refNodeId = referenceDescription.NodeId;
                            // Byte-array identifiers are compared by content, since array Equals
                            // compares references; for example, opaque {1,2} in ns 3 matches
                            // another {1,2} in ns 3. All other identifiers use Equals, and the
                            // namespace index must match too.
                            node.IsMarked = context.AlreadySelected.Any((i) =>
                            {
                                if (i.Identifier is byte[] b1 &&
                                    refNodeId.Identifier is byte[] b2 &&
                                    b1.AsSpan().SequenceEqual(b2.AsSpan()))
                                {
                                    return i.NamespaceIndex.Equals(refNodeId.NamespaceIndex);
                                }

                                return i.Identifier.Equals(refNodeId.Identifier) &&
                                       i.NamespaceIndex.Equals(refNodeId.NamespaceIndex);
                            });
                            // Every new node gets a placeholder child, which makes it expandable
                            // and lets BrowseAsync load its real children later.
                            node.Children.Add(TreeViewObjectNode.CreatePlaceholder(node));
                            list.Add(node);
                        }
                    }
                }
            }

            return list;
        }

        public static IList GetNodeObjectPropertyNames(OpcUANodeObject nodeObject)
        {
            // Returns the display names of the node object's property descriptors, in the order
            // GetProperties gives them.
            return (from p in nodeObject.GetProperties().Cast<OpcUANodePropertyDescriptor>()
                    select p.DisplayName).ToList();
        }

        public static OpcUANodeObject GetNodeObject(OpcUaContext context, NodeId nodeId)
        {
            // A cached entry is returned even when the client is disconnected. context itself must
            // not be null, because the lines after the cache check use it directly.
            if (context?.NodeObjectCache?.ContainsKey(nodeId) == true)
            {
                return context.NodeObjectCache[nodeId];
            }

            if (!context.Client.IsConnected)
            {
                MessageBoxHelper.ShowError(context.Window, ResourcesHelper.GetValue("_General_UnableToReconnectToOPCServer_YouMayRetryLaterAgain_"));
                return null;
            }

            // On a cache miss, a new node object is cached and returned without any attribute
            // read.
            var nodeObject = new OpcUANodeObject();

            context?.NodeObjectCache?.Add(nodeId, nodeObject);

            return nodeObject;
        }

        public static async Task<OpcUANodeObject> GetNodeObjectAsync(OpcUaContext context, NodeId nodeId)
        {
            var nodeObjectRead = false;
            OpcUANodeObject nodeObject = null;

            // StopReconnecting stays true only if it was already true and the node is cached; for
            // example, true and not cached becomes false.
            context.StopReconnecting = context.StopReconnecting && context.NodeObjectCache.ContainsKey(nodeId);
            if (context.Client.IsConnected)
            {
                nodeObject = new OpcUANodeObject();
                try
                {
                    await AddAttributesToNodeObjectAsync(context, nodeId, nodeObject).ConfigureAwait(false);

                    // The read counts as successful whenever no exception is thrown.
                    nodeObjectRead = true;
                }
                catch (Exception exception)
                {
                    LogHelper.Error(exception);
                    nodeObjectRead = false;
                }
            }

            if (nodeObjectRead)
            {
                // Removing before adding replaces any earlier entry for the node with the fresh
                // read.
                context.NodeObjectCache.Remove(nodeId);
                context.NodeObjectCache.Add(nodeId, nodeObject);
            }
            else if (context.NodeObjectCache.ContainsKey(nodeId))
            {
                // If the read failed or the client was offline, the cached object is used and
                // flagged CachedRead. Without a cached object the method returns null, even though
                // an empty object may have been created.
                nodeObject = context.NodeObjectCache[nodeId];
                nodeObject.CachedRead = true;
            }

            return nodeObject;
        }

        public static void AddAttributesToNodeObject(OpcUaContext context, NodeId nodeId, OpcUANodeObject nodeObject)
        {
            var nodesToRead = new ReadValueIdCollection();
            // One ReadValueId per attribute id defined by the stack, all for the same node, sent
            // in a single Read.
            foreach (var attributeId in Attributes.GetIdentifiers())
            {
                nodesToRead.Add(new ReadValueId
                {
                    NodeId = nodeId,
                    AttributeId = attributeId,
                    IndexRange = null,
                    DataEncoding = null
                });
            }

            context.Session.Read(null, 0, TimestampsToReturn.Neither, nodesToRead, out var values, out var diagnosticInfos);

            for (var i = 0; i < nodesToRead.Count; i++)
            {
                // Attributes the node's class does not have come back as BadAttributeIdInvalid and
                // are skipped. Other bad statuses are kept with their status code.
                if (values[i].StatusCode != StatusCodes.BadAttributeIdInvalid)
                {
                    var attributeProperty = new OpcUANodeProperty
                    {
                        ValueId = nodesToRead[i],
                        Name = Attributes.GetBrowseName(nodesToRead[i].AttributeId),
                        Value = values[i].Value,
                        StatusCode = values[i].StatusCode
                    };

                    // Diagnostics may be shorter than the request or missing, so one is attached
                    // only where it exists at the same index.
                    if ((diagnosticInfos?.Count ?? 0) > i)
                    {
                        attributeProperty.DiagnosticInfo = diagnosticInfos[i];
                    }

                    // The index i is the position in the full request, so the stored positions
                    // have gaps where attributes were skipped.
                    nodeObject.AddProperty(attributeProperty, "Attributes", i);
                }
            }
        }

        public static async Task<bool> AddAttributesToNodeObjectAsync(OpcUaContext context, NodeId nodeId, OpcUANodeObject nodeObject)
        {
            var nodesToRead = new ReadValueIdCollection();
            foreach (var attributeId in Attributes.GetIdentifiers())
            {
                nodesToRead.Add(new ReadValueId
                {
                    NodeId = nodeId,
                    AttributeId = attributeId,
                    IndexRange = null,
                    DataEncoding = null
                });
            }

            // The read goes through the client wrapper, and a null result gives false without
            // touching the node object.
            var readNodesResult = await context.Client.ReadAsync(null, 0, TimestampsToReturn.Neither, nodesToRead).ConfigureAwait(false);
            if (readNodesResult == null)
            {
                return false;
            }

            var values = readNodesResult?.Item1;
            var diagnosticInfos = readNodesResult?.Item2;
            
            // Both validations require one entry per request, which keeps values[i] and
            // nodesToRead[i] in line below.
            ClientBase.ValidateResponse(values, nodesToRead);
            ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToRead);

            for (var i = 0; i < nodesToRead.Count; i++)
            {
                if (values[i].StatusCode != StatusCodes.BadAttributeIdInvalid)
                {
                    var value = values[i].Value;
                    
                    // Serialize collections and enumeratables into json strings to reduce process complexity during selection
                    if (value != null && (value is IEnumerable && !(value is string) || value is ICollection))
                    {
                        value = JsonConvert.SerializeObject(value);
                    }
                    
                    var attributeProperty = new OpcUANodeProperty
                    {
                        ValueId = nodesToRead[i],
                        Name = Attributes.GetBrowseName(nodesToRead[i].AttributeId),
                        Value = value,
                        StatusCode = values[i].StatusCode
                    };
                    
                    if ((diagnosticInfos?.Count ?? 0) > i)
                    {
                        attributeProperty.DiagnosticInfo = diagnosticInfos[i];
                    }
                    
                    nodeObject.AddProperty(attributeProperty, "Attributes", i);
                }
            }

            return true;
        }

        public static void AddPropertiesToNodeObject(OpcUaContext context, NodeId nodeId, OpcUANodeObject nodeObject)
        {
            var nodeProperties = GetNodeProperties(context, nodeId);
            // Each property is stored under the Properties category, with its list index as its
            // position.
            for (var i = 0; i < nodeProperties.Count; i++)
            {
                var nodeProperty = nodeProperties[i];
                nodeObject.AddProperty(nodeProperty, "Properties", i);
            }
        }

        public static async Task<bool> AddPropertiesToNodeObjectAsync(OpcUaContext context, NodeId nodeId, OpcUANodeObject nodeObject)
        {
            var nodeProperies = await GetNodePropertiesAsync(context, nodeId).ConfigureAwait(false);
            // A null property list means the read returned nothing, and the node object is left
            // unchanged.
            if (nodeProperies == null)
            {
                return false;
            }
            for (var i = 0; i < nodeProperies.Count; i++)
            {
                var nodeProperty = nodeProperies[i];
                nodeObject.AddProperty(nodeProperty, "Properties", i);
            }

            return true;
        }

        public static IList<OpcUANodeProperty> GetNodeProperties(OpcUaContext context, NodeId nodeId)
        {
            var attributes = new ReadValueIdCollection();
            // Browses forward references of every reference type and node class, so child objects
            // and methods are listed along with properties.
            var browser = new Opc.Ua.Client.Browser(context.Session)
            {
                BrowseDirection = BrowseDirection.Forward, IncludeSubtypes = true, ContinueUntilDone = true
            };
            var references = browser.Browse(nodeId);
            // Each reference adds one ReadValueId for the Value attribute, in browse order, so
            // references[i] belongs to the i-th read result.
            foreach (var current in references)
            {
                attributes.Add(new ReadValueId
                {
                    NodeId = ConvertExpandedNodeIdToNodeId(current.NodeId, context.Session?.NamespaceUris), AttributeId = Attributes.Value, IndexRange = null,
                    DataEncoding = null
                });
            }

            var nodeProperties = new List<OpcUANodeProperty>();
            if (attributes.Count == 0)
            {
                // A node with no forward references returns an empty list without a read.
                return nodeProperties;
            }

            context.Session.Read(null, 0, TimestampsToReturn.Neither, attributes, out var values, out var diagnosticInfos);
            ClientBase.ValidateResponse(values, attributes);
            ClientBase.ValidateDiagnosticInfos(diagnosticInfos, attributes);

            for (var i = 0; i < attributes.Count; i++)
            {
                var nodeProperty = new OpcUANodeProperty
                {
                    ValueId = attributes[i],
                    Name = references[i].ToString(),
                    Value = values[i].Value,
                    StatusCode = values[i].StatusCode
                };
                if ((diagnosticInfos?.Count ?? 0) > i)
                {
                    nodeProperty.DiagnosticInfo = diagnosticInfos[i];
                }

                nodeProperties.Add(nodeProperty);
            }

            return nodeProperties;
        }

        public static IList<OpcUANodeProperty> GetNodeProperties(OpcUaConnectionInfo connectionInfo, NodeId nodeId)
        {
            var attributes = new ReadValueIdCollection();
            // Same as the context overload, but it uses the connection's client session for both
            // the browse and the read.
            var browser = new Opc.Ua.Client.Browser(connectionInfo.Client.ClientSession)
            {
                BrowseDirection = BrowseDirection.Forward, IncludeSubtypes = true, ContinueUntilDone = true
            };
            var references = browser.Browse(nodeId);
            foreach (var current in references)
            {
                attributes.Add(new ReadValueId
                {
                    NodeId = ConvertExpandedNodeIdToNodeId(current.NodeId, connectionInfo.Client.ClientSession.NamespaceUris), AttributeId = Attributes.Value, IndexRange = null,
                    DataEncoding = null
                });
            }

            var nodeProperties = new List<OpcUANodeProperty>();
            if (attributes.Count == 0)
            {
                return nodeProperties;
            }

            connectionInfo.Client.ClientSession.Read(null, 0, TimestampsToReturn.Neither, attributes, out var values, out var diagnosticInfos);
            ClientBase.ValidateResponse(values, attributes);
            ClientBase.ValidateDiagnosticInfos(diagnosticInfos, attributes);

            for (var i = 0; i < attributes.Count; i++)
            {
                var nodeProperty = new OpcUANodeProperty
                {
                    ValueId = attributes[i],
                    Name = references[i].ToString(),
                    Value = values[i].Value,
                    StatusCode = values[i].StatusCode
                };
                if ((diagnosticInfos?.Count ?? 0) > i)
                {
                    nodeProperty.DiagnosticInfo = diagnosticInfos[i];
                }

                nodeProperties.Add(nodeProperty);
            }

            return nodeProperties;
        }

        /// <summary>
        /// The browse is still synchronous; only the read is awaited. A null read result gives
        /// null, while a node with no references gives an empty list.
        /// </summary>
        public static async Task<IList<OpcUANodeProperty>> GetNodePropertiesAsync(OpcUaContext context, NodeId nodeId, CancellationToken? nullableCancellationToken = null)
        {
            var nodesToRead = new ReadValueIdCollection();
            var browser = new Opc.Ua.Client.Browser(context.Session)
            {
                BrowseDirection = BrowseDirection.Forward, IncludeSubtypes = true, ContinueUntilDone = true
            };

            var references = browser.Browse(nodeId);
            foreach (var current in references)
            {
                nodesToRead.Add(new ReadValueId
                {
                    NodeId = ConvertExpandedNodeIdToNodeId(current.NodeId, context.Session?.NamespaceUris), AttributeId = Attributes.Value, IndexRange = null,
                    DataEncoding = null
                });
            }

            var nodeProperties = new List<OpcUANodeProperty>();
            if (nodesToRead.Count == 0)
            {
                return nodeProperties;
            }

            var readNodesResult = await context.Client.ReadAsync(null, 0, TimestampsToReturn.Neither, nodesToRead).ConfigureAwait(false);
            if (readNodesResult == null)
            {
                return null;
            }

            var values = readNodesResult?.Item1;
            var diagnosticInfos = readNodesResult?.Item2;

            ClientBase.ValidateResponse(values, nodesToRead);
            ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToRead);

            for (var i = 0; i < nodesToRead.Count; i++)
            {
                var nodeProperty = new OpcUANodeProperty
                {
                    ValueId = nodesToRead[i],
                    Name = references[i].ToString(),
                    Value = values[i].Value,
                    StatusCode = values[i].StatusCode
                };
                if ((diagnosticInfos?.Count ?? 0) > i)
                {
                    nodeProperty.DiagnosticInfo = diagnosticInfos[i];
                }

                nodeProperties.Add(nodeProperty);
            }

            return nodeProperties;
        }

        public static NodeId ConvertExpandedNodeIdToNodeId(ExpandedNodeId expandedNodeId, NamespaceTable namespaceUris)
        {
            // A null or null-valued ExpandedNodeId gives null; callers in this class check for
            // that and skip such targets.
            if (expandedNodeId == null || expandedNodeId.IsNull)
            {
                return null;
            }

            // Only ids that carry a namespace URI need the table, which must be non-null then. An
            // id in that form whose URI sits at index 2 becomes a NodeId in namespace 2 with the
            // same identifier, while other ids keep their index through the cast.
            return expandedNodeId.IsAbsolute ? ExpandedNodeId.ToNodeId(expandedNodeId, namespaceUris.GetOrThrowIfNull(nameof(namespaceUris))) : (NodeId)expandedNodeId;
        }

        public static int ConvertNamespaceUriToNamespaceIndex(string namespaceUri, NamespaceTable namespaceTable)
        {
            var namespaceIndex = -1;

            // Text that parses as a ushort is taken as the index directly; for example, "3" gives
            // 3 with no table lookup. Text that does not parse, such as 70000, is looked up as a
            // URI.
            if (ushort.TryParse(namespaceUri, out var value))
            {
                namespaceIndex = value;
            }
            else
            {
                // A null table gives -1, and so does a URI the table does not contain.
                namespaceIndex = namespaceTable?.GetIndex(namespaceUri) ?? -1;
            }

            return namespaceIndex;
        }

        public static ReferenceDescriptionCollection Browse(Opc.Ua.Client.Session session, BrowseDescription nodeToBrowse, bool throwOnError)
        {
            // Browses with no view restriction, through the full overload.
            return Browse(session, null, nodeToBrowse, throwOnError);
        }

        public static ReferenceDescriptionCollection Browse(Opc.Ua.Client.Session session, ViewDescription view, BrowseDescription nodeToBrowse, bool throwOnError)
        {
            // Browses a single node and follows continuation points until every page is collected.
            // Errors are raised or swallowed according to throwOnError.
            try
            {
                var references = new ReferenceDescriptionCollection();
                var nodesToBrowse = new BrowseDescriptionCollection();
                nodesToBrowse.Add(nodeToBrowse);
                // A maximum of 0 places no client-side limit; the server may still split the
                // result into pages with continuation points.
                session.Browse(null, view, 0u, nodesToBrowse, out var results, out var diagnosticInfos);
                ClientBase.ValidateResponse(results, nodesToBrowse);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToBrowse);

                while (true)
                {
                    // A bad status on any page ends the browse with a ServiceResultException. That
                    // exception is wrapped again by the catch below.
                    if (StatusCode.IsBad(results[0].StatusCode))
                    {
                        throw new ServiceResultException(results[0].StatusCode);
                    }

                    for (var i = 0; i < results[0].References.Count; i++)
                    {
                        references.Add(results[0].References[i]);
                    }

                    // Paging stops on an empty page or when no continuation point is returned.
                    if (results[0].References.Count == 0 || results[0].ContinuationPoint == null)
                    {
                        break;
                    }

                    var continuationPoints = new ByteStringCollection();
                    continuationPoints.Add(results[0].ContinuationPoint);
                    // The release flag is false, so the server returns the next page instead of
                    // dropping the continuation point.
                    session.BrowseNext(null, false, continuationPoints, out results, out diagnosticInfos);
                    ClientBase.ValidateResponse(results, continuationPoints);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, continuationPoints);
                }

                return references;
            }
            catch (Exception ex)
            {
                // Every error is wrapped as BadUnexpectedError, keeping the original as the inner
                // exception. With throwOnError false the method returns null.
                if (throwOnError)
                {
                    throw new ServiceResultException(ex, StatusCodes.BadUnexpectedError);
                }
            }

            return null;
        }

        public static ReferenceDescriptionCollection BrowseSuperTypes(Opc.Ua.Client.Session session, NodeId typeId, bool throwOnError)
        {
            // Follows HasSubtype upward one level at a time, keeping only the first supertype of
            // each level; for example, Double yields Number and then BaseDataType.
            var referenceDescriptionCollection = new ReferenceDescriptionCollection();
            try
            {
                var nodeToBrowse = new BrowseDescription
                {
                    NodeId = typeId, BrowseDirection = BrowseDirection.Inverse, ReferenceTypeId = ReferenceTypeIds.HasSubtype, IncludeSubtypes = false,
                    NodeClassMask = 0u,
                    ResultMask = (uint)BrowseResultMask.All
                };

                var referenceDescriptions = Browse(session, nodeToBrowse, throwOnError);
                // Stops when a level has no supertype, or when Browse returns null because an
                // error was swallowed.
                while ((referenceDescriptions?.Count ?? 0) > 0)
                {
                    referenceDescriptionCollection.Add(referenceDescriptions[0]);
                    if (referenceDescriptions[0].NodeId.IsAbsolute)
                    {
                        // A supertype id that carries a namespace URI ends the walk, because the
                        // cast below would drop that URI.
                        break;
                    }

                    // The same browse description is reused, with only the start node moved up one
                    // level.
                    nodeToBrowse.NodeId = (NodeId)referenceDescriptions[0].NodeId;
                    referenceDescriptions = OpcUaHelper.Browse(session, nodeToBrowse, throwOnError);
                }

                return referenceDescriptionCollection;
            }
            catch (Exception ex)
            {
                // An error is wrapped and thrown when throwOnError is set; otherwise the method
                // returns null.
                if (throwOnError)
                {
                    throw new ServiceResultException(ex, StatusCodes.BadUnexpectedError);
                }
            }

            return null;
        }

        public static bool CompareEndpointsIgnoringMissingCert(EndpointDescription first, EndpointDescription second)
        {
            // Two nulls count as equal and one null as unequal, so the endpoint lookup in
            // ConnectFromDialogAsync can pass a missing configured endpoint.
            if (first == null && second == null)
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            // If either side has no certificate, only the URL, security level and security mode
            // are compared, so a configured endpoint saved without a certificate still matches the
            // server's entry.
            if (first.ServerCertificate == null || second.ServerCertificate == null)
            {
                var isUrlEqual = first.EndpointUrl.Equals(second.EndpointUrl);
                var isSecurityEqual = first.SecurityLevel.Equals(second.SecurityLevel) && first.SecurityMode.Equals(second.SecurityMode);
                return isUrlEqual && isSecurityEqual;
            }

            // With certificates on both sides, the stack's full endpoint equality is used.
            return first.Equals(second);
        }
    }
}
