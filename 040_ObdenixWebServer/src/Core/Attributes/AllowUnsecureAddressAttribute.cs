/*
 * Empty marker; the secure-channel middleware finds it in endpoint metadata and lets through
 * requests it would otherwise answer with 404.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Obdenix.WebServer.Core.Attributes;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class AllowUnsecureAddressAttribute : ActionFilterAttribute
{
}
