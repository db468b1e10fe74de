/*
 * Collects validation results and adds errors or warnings either from a plain message or from a
 * format string with arguments passed to ReplaceWith.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obdenix.BuildingBlocks;

public class BlockValidationResultCollection : Collection<BlockValidationResult>
{
	/// <summary>
	/// Each access builds a new list, so changing it leaves the collection untouched and every call
	/// rescans all results.
	/// </summary>
	public List<BlockValidationResult> Errors => (from vi in this
		where vi.Type == BlockValidationResultTypes.Error
		select vi).ToList();

	public List<BlockValidationResult> Warnings => (from vi in this
		where vi.Type == BlockValidationResultTypes.Warning
		select vi).ToList();

	public void AddError(string message)
	{
		Add(new BlockValidationResult(BlockValidationResultTypes.Error, message));
	}

	public void AddError(string format, params object[] args)
	{
		Add(new BlockValidationResult(BlockValidationResultTypes.Error, format.ReplaceWith(args)));
	}

	/// <summary>
	/// Adds at most one error per code: if any result already carries this code, of either type,
	/// the call does nothing. A null code matches every result added without one, so it is dropped
	/// whenever such a result exists.
	/// </summary>
	public void AddErrorWithCode(string code, string message)
	{
		if (!this.Any((BlockValidationResult r) => r.Code == code))
		{
			Add(new BlockValidationResult(BlockValidationResultTypes.Error, message, code));
		}
	}

	public void AddErrorWithCode(string code, string format, params object[] args)
	{
		if (!this.Any((BlockValidationResult r) => r.Code == code))
		{
			Add(new BlockValidationResult(BlockValidationResultTypes.Error, format.ReplaceWith(args), code));
		}
	}

	public void AddWarning(string message)
	{
		Add(new BlockValidationResult(BlockValidationResultTypes.Warning, message));
	}

	public void AddWarning(string format, params object[] args)
	{
		Add(new BlockValidationResult(BlockValidationResultTypes.Warning, format.ReplaceWith(args)));
	}
}
