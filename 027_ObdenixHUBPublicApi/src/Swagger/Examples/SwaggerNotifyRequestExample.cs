/*
 * Supplies the Swagger sample for SendAlertRequest: an alert from sender PB4558 with a description
 * and priority 2.
 */
using Obdenix.HUB.Public.Api.Models.Request.Alert;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.HUB.Public.Api.Swagger.Examples;

public class SwaggerNotifyRequestExample : IExamplesProvider<SendAlertRequest>
{
	public SendAlertRequest GetExamples()
	{
		return new SendAlertRequest
		{
			Sender = "PB4558", Description = "Temperature reading exceeds normal range.", Priority = 2
		};
	}
}
