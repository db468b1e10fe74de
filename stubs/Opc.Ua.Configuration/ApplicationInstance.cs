// Stand-in for the OPC UA .NET application configuration helper (assembly Opc.Ua.Configuration).
namespace Opc.Ua.Configuration
{
    public class ApplicationInstance
    {
        public string ApplicationName { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public ApplicationConfiguration ApplicationConfiguration { get; set; }
    }
}
