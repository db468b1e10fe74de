using Obdenix.HUB.BLL.SignalR.Services.Box;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.BLL.SignalR.Services.FlowProjects;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.BLL.SignalR.Services.Variable;
using Obdenix.HUB.BLL.SignalR.Services.WebRuntimes;

namespace Obdenix.HUB.BLL.SignalR.Services;

/// <summary>
/// The join checks of every live-update kind behind one service, as the live updates hub asks them.
/// </summary>
public interface ISignalrValidationService : ISignalrListValidationService, ISignalrVariableValidationService, ISignalrBoxValidationService, ISignalrBoxOverviewValidationService, ISignalrFlowProjectsValidationService, ISignalrWebRuntimeValidationService
{
}
