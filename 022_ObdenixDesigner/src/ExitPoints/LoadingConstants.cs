using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.ExitPoints
{
    /// <summary>
    /// Names of stored package JSON members and element types the loading migrations look for.
    /// </summary>
    internal static class LoadingConstants
    {
        public const string ElementTypeNameJTokenName = nameof(DataElementInfo.ElementTypeName);

        public const string EDGELISTELEMENTINFO = nameof(EdgeListElementInfo);

        public const string EDGE_TYPE_MEMBER_NAME = nameof(EdgeListElementInfo.EdgeType);

        public const string ODATALISTELEMENTINFO = nameof(ODataListElementInfo);
    }
}
