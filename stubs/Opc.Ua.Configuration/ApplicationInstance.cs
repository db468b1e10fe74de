// Stand-in for the OPC UA .NET application configuration helper (assembly Opc.Ua.Configuration).
namespace Opc.Ua.Configuration
{
    public class ApplicationInstance
    {
        public ApplicationConfiguration ApplicationConfiguration { get; set; }
    }
}
