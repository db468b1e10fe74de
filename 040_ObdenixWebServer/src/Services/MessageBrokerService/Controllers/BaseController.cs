/*
 * Base class for message-broker controllers. It resolves pipe clients from the service provider
 * and turns pipe replies or plain values into MessageBrokerResponse objects. Result copies a
 * PipeServerResponse field by field, while ResultSuccess builds a fixed 200 success. Both pass
 * content through GetStringContent.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.HUB.Common.PipeCommunication;

namespace Obdenix.WebServer.Services.MessageBrokerService.Controllers
{
    public abstract class BaseController
    {
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// These are resolved on every access rather than held, and GetService yields null if the
        /// type is not registered.
        /// </summary>
        protected PipeClientService RuntimeManagementService => _serviceProvider.GetService<RuntimeManagementService>();
        protected PipeClientService ManagementService => _serviceProvider.GetService<ManagementService>();

        protected BaseController(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// If the reply has no StatusCode, the code becomes 200 on success and 500 otherwise. For
        /// example, a null code with IsSuccessful false gives 500.
        /// </summary>
        protected MessageBrokerResponse Result(PipeServerResponse pipeServerResponse, params (string, string)[] properties)
        {
            return new MessageBrokerResponse
            {
                IsFile = pipeServerResponse.IsFile,
                FileBytes = pipeServerResponse.FileBytes,
                ContentType = pipeServerResponse.ContentType,
                StatusCode = pipeServerResponse.StatusCode ?? (pipeServerResponse.IsSuccessful ? 200 : 500),
                IsSuccessful = pipeServerResponse.IsSuccessful,
                HasError = pipeServerResponse.HasError,
                ErrorMessage = pipeServerResponse.ErrorMessage,
                FileName = pipeServerResponse.FileName,
                Properties = properties,
                MessageActionName = pipeServerResponse.MessageType,
                Content = GetStringContent(pipeServerResponse.Content)
            };
        }

        protected MessageBrokerResponse ResultSuccess(object content = null, (string, string)[] properties = null)
        {
            return new MessageBrokerResponse
            {
                StatusCode = 200,
                IsSuccessful = true,
                Properties = properties,
                Content = GetStringContent(content)
            };
        }

        private static string GetStringContent(object content)
        {
            // A string is returned unchanged so it is not JSON-quoted, while null or any other
            // value goes to JsonConvert.
            if (content is string) return (string)content;
            return JsonConvert.SerializeObject(content);
        }
    }
}
