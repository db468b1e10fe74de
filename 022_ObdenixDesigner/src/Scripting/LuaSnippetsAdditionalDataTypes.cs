/*
 * Lists additional data types for Lua snippets: None as 0, then seven kinds numbered 1 to 7.
 */
namespace Obdenix.Designer.Scripting
{
    internal enum LuaSnippetsAdditionalDataTypes
    {
        None = 0,
        AzureIotHubMessage = 1,
        AzureIotHubDirect = 2,
        AzureEventHubMessage = 3,
        Mail = 4,
        S7 = 5,
        OpcUa = 6,
        Dataflow = 7
    }
}
