/*
 * Empty marker; GlobalExceptionFilter looks for it in endpoint metadata to choose how the error
 * body is written.
 */
using System;

namespace Obdenix.WebServer.Core.Attributes;

public class UseJsonResultForErrorsAttribute : Attribute
{
}
