/*
 * A plain holder for one validation finding: its type, an optional code and a message. The
 * two-argument constructor leaves Code null, which matters to the code-based duplicate check in
 * BlockValidationResultCollection.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Obdenix.BuildingBlocks;

[DebuggerDisplay("Type = {Type}, Code = {Code}, Message = {Message}")]
public class BlockValidationResult
{
	public BlockValidationResultTypes Type { get; set; }

	public string Code { get; set; }

	public string Message { get; set; }

	public BlockValidationResult(BlockValidationResultTypes type, string message)
		: this(type, message, (string)null)
	{
	}

	public BlockValidationResult(BlockValidationResultTypes type, string message, string code)
	{
		Type = type;
		Code = code;
		Message = message;
	}
}
