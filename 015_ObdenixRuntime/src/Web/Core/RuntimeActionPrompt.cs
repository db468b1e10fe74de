/*
 * Immutable record carrying a prompt's kind, title and message.
 */
namespace Obdenix.Runtime.Web.Core;

public sealed record RuntimeActionPrompt(string Kind, string Title, string Message);
