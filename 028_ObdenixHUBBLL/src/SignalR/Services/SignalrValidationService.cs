/*
 * Gathers the per-entity SignalR join checks behind one object: it implements the combined
 * ISignalrValidationService as well as each specific validation interface, and every method
 * forwards unchanged to the matching injected service and returns that task without awaiting it.
 * No decision is made here; whether a user may join a group is settled entirely by the list,
 * variable, box, box overview, flow project and web runtime services passed to the constructor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obdenix.HUB.BLL.SignalR.Services.Box;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.BLL.SignalR.Services.FlowProjects;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.BLL.SignalR.Services.Variable;
using Obdenix.HUB.BLL.SignalR.Services.WebRuntimes;

namespace Obdenix.HUB.BLL.SignalR.Services;

internal class SignalrValidationService : ISignalrValidationService, ISignalrListValidationService, ISignalrVariableValidationService, ISignalrBoxValidationService, ISignalrBoxOverviewValidationService, ISignalrFlowProjectsValidationService, ISignalrWebRuntimeValidationService
{
    private readonly ISignalrListValidationService signalrListValidationService;
    private readonly ISignalrVariableValidationService signalrVariableValidationService;
    private readonly ISignalrBoxValidationService signalrBoxValidationService;
    private readonly ISignalrBoxOverviewValidationService signalrBoxOverviewValidationService;
    private readonly ISignalrFlowProjectsValidationService signalrFlowProjectsValidationService;
    private readonly ISignalrWebRuntimeValidationService signalrWebRuntimeValidationService;

    /// <summary>
    /// All six dependencies are stored exactly as given; none is checked for null, so a missing one
    /// would surface only when its own method is called.
    /// </summary>
    public SignalrValidationService(ISignalrListValidationService signalrListValidationService, ISignalrVariableValidationService signalrVariableValidationService, ISignalrBoxValidationService signalrBoxValidationService, ISignalrBoxOverviewValidationService signalrBoxOverviewValidationService, ISignalrFlowProjectsValidationService signalrFlowProjectsValidationService, ISignalrWebRuntimeValidationService signalrWebRuntimeValidationService)
    {
        this.signalrListValidationService = signalrListValidationService;
        this.signalrVariableValidationService = signalrVariableValidationService;
        this.signalrBoxValidationService = signalrBoxValidationService;
        this.signalrBoxOverviewValidationService = signalrBoxOverviewValidationService;
        this.signalrFlowProjectsValidationService = signalrFlowProjectsValidationService;
        this.signalrWebRuntimeValidationService = signalrWebRuntimeValidationService;
    }

    public Task<bool> CanCurrentUserJoinToListUpdates(int sharedVariableListId)
    {
        return this.signalrListValidationService.CanCurrentUserJoinToListUpdates(sharedVariableListId);
    }

    public Task<bool> CanCurrentUserJoinToUserGroupVariablesUpdates(int userGroupId)
    {
        return this.signalrVariableValidationService.CanCurrentUserJoinToUserGroupVariablesUpdates(userGroupId);
    }

    /// <summary>
    /// Unlike the other checks, this one takes a list of box ids and yields a single answer for the
    /// whole list; how a partly allowed list is judged is left to the box validation service.
    /// </summary>
    public Task<bool> CanCurrentUserJoinToBoxesUpdates(List<int> boxIds)
    {
        return this.signalrBoxValidationService.CanCurrentUserJoinToBoxesUpdates(boxIds);
    }

    public Task<bool> CanCurrentUserJoinToBoxOverviewUpdates(int userGroupId)
    {
        return this.signalrBoxOverviewValidationService.CanCurrentUserJoinToBoxOverviewUpdates(userGroupId);
    }

    public Task<bool> CanCurrentUserJoinToFlowProjectsUpdates(int userGroupId)
    {
        return this.signalrFlowProjectsValidationService.CanCurrentUserJoinToFlowProjectsUpdates(userGroupId);
    }

    public Task<bool> CanCurrentUserJoinToWebRuntimesUpdates(int userGroupId)
    {
        return this.signalrWebRuntimeValidationService.CanCurrentUserJoinToWebRuntimesUpdates(userGroupId);
    }
}
