/*
 * Pipe client for the "RuntimeManagementServerPipeName" server, reached through the inherited
 * RequestAsync method.
 */
using Obdenix.HUB.Common.PipeCommunication;

namespace Obdenix.WebServer.Services;

public class RuntimeManagementService : PipeClientService
{
	public RuntimeManagementService() : base("RuntimeManagementServerPipeName", "Runtime Management")
	{ }
}
