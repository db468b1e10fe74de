/*
 * Declares the handler type for live update hub events, which takes one event argument and returns
 * nothing.
 */
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.SignalR.Core;
using Obdenix.HUB.Common.SignalR;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.BLL.Services;
using Microsoft.Extensions.Logging;
using Obdenix.HUB.BLL.Abstractions.Services;
using System.Collections.Concurrent;
using Obdenix.HUB.BLL.SignalR.Services.List;
namespace Obdenix.HUB.BLL.SignalR.Hubs
{
    /// <summary>
    /// TEventArgs is contravariant, so a handler for a base argument type can serve a derived one.
    /// </summary>
    public delegate void LiveUpdatesHubEventHandler<in TEventArgs>(TEventArgs e);
}
