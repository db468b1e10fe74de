/*
 * Declares two TCP server kinds; Logs is 0 and Usages is 1 implicitly.
 */
namespace Obdenix.ManagementService.Network
{
    public enum TcpServerType
    {
        Logs,
        Usages
    }
}
