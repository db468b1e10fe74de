/*
 * Empty marker; endpoints carrying it must pass the secure-channel middleware's HTTPS-and-port
 * check.
 */
using System;
using Microsoft.AspNetCore.Mvc;

namespace Obdenix.WebServer.Core.Attributes;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class UseSecureAddressAttribute : Attribute
{
}
