/*
 * Action filter that answers 413 when a request's declared Content-Length exceeds the limit given
 * to the attribute.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Obdenix.WebServer.Core.Filters;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public class MaxContentLengthAttribute : ActionFilterAttribute
{
    #region Constructors

    public MaxContentLengthAttribute(long maxContentType)
    {
        _maxContentType = maxContentType;
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var contentLength = context?.HttpContext.Request.ContentLength;
        // Requests without a Content-Length header have no value and pass. The check is strict: a
        // limit of 1024 accepts exactly 1024 bytes and rejects 1025.
        if (contentLength.HasValue && contentLength.Value > _maxContentType)
        {
            context.Result = new StatusCodeResult(413);
        }

        // Runs even after a 413 is set; the assigned Result still short-circuits the action.
        base.OnActionExecuting(context);
    }

    #endregion

    #region Fields

    private readonly long _maxContentType;

    #endregion
}
