/*
 * Pipe client for the "ManagementServerPipeName" server; requests go through the inherited
 * RequestAsync.
 */
using Obdenix.HUB.Common.PipeCommunication;

namespace Obdenix.WebServer.Services;

public class ManagementService : PipeClientService
{
	public ManagementService() : base("ManagementServerPipeName", "Management")
	{ }
}
