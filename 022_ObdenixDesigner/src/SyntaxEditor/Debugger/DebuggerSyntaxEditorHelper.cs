/*
 * Drives debugger markers in an Actipro SyntaxEditor document. It toggles breakpoints on whole
 * lines, moves the current-statement highlight to the next enabled breakpoint or to a given line,
 * and lists enabled breakpoints as one-based line numbers. Offsets are translated to the snapshot
 * that the parse data or the current text uses before they are applied. Breakpoints are allowed
 * only on non-blank lines of documents with LL parse data whose starting token is not classified
 * as a comment.
 */
using System;
using System.Collections.Generic;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

namespace Obdenix.Designer.SyntaxEditor.Debugger;

internal static class DebuggerSyntaxEditorHelper
{
	/// <summary>
	/// Maps the offset onto the parse data's snapshot when there is one, then walks from the
	/// deepest AST node at that offset toward the root; it returns the first node met, or null when
	/// no node covers the offset.
	/// </summary>
	private static IAstNode? FindContainingStatement(ILLParseData parseData, TextSnapshotOffset snapshotOffset)
	{
		var offset = snapshotOffset.Offset;
		if (parseData.Snapshot != null)
		{
			offset = (int)snapshotOffset.TranslateTo(parseData.Snapshot!, default(TextOffsetTrackingMode));
		}
		for (var parseNode = parseData.Ast.FindDescendantNode(offset); parseNode != null; parseNode = parseNode.Parent)
		{
			var astNode = parseNode;
			if (astNode != null)
			{
				return astNode;
			}
		}
		return null;
	}
	public static TextSnapshotOffset SetCurrentStatement(ActiproSoftware.Text.IEditorDocument document, TextSnapshotOffset startSnapshotOffset)
	{
		// A deleted start offset skips the search and simply clears the highlight.
		if (!startSnapshotOffset.IsDeleted)
		{
			// The filter makes disabled breakpoints invisible to FindNext.
			var tagSearchOptions = new TagSearchOptions<BreakpointIndicatorTag>
			{
				Filter = ((TagVersionRange<BreakpointIndicatorTag> tr) => tr.Tag.IsEnabled)
			};
			var tagVersionRange = document.IndicatorManager.Breakpoints.FindNext(startSnapshotOffset, tagSearchOptions);
			if (tagVersionRange != null)
			{
				// Translating to the start offset's snapshot ties both the highlight and the
				// returned offset, which is the range end, to that snapshot.
				var range = tagVersionRange!.VersionRange.Translate(startSnapshotOffset.Snapshot);
				var result = new TextSnapshotOffset(range.Snapshot, range.EndOffset);
				document.IndicatorManager.CurrentStatement.SetInstance(range);
				return result;
			}
		}
		// Returning Deleted means that passing the result straight back into this method clears
		// the highlight again instead of searching.
		document.IndicatorManager.CurrentStatement.Clear();
		return TextSnapshotOffset.Deleted;
	}
	public static bool ToggleBreakpoint(TextSnapshotOffset snapshotOffset)
	{
		if (!CanToggleBreakpoint(snapshotOffset))
		{
			return false;
		}
		// CanToggleBreakpoint has already confirmed that this cast succeeds.
		var document = snapshotOffset.Snapshot.Document as ActiproSoftware.Text.IEditorDocument;
		// Line bounds are read from the current snapshot and the range is tied to that same
		// snapshot, so the bounds match the text they describe.
		var range = new TextSnapshotRange(document!.CurrentSnapshot, document!.CurrentSnapshot.Lines[snapshotOffset.Line.Index].StartOffset, document!.CurrentSnapshot.Lines[snapshotOffset.Line.Index].EndOffset);
		// The tag is created before Toggle so that its content provider can be attached to the
		// returned range afterward.
		var breakpointTagState = new CustomBreakpointIndicatorTag();
		var tagVersionRange = document!.IndicatorManager.Breakpoints.Toggle(range, breakpointTagState);
		// The content provider is attached only when Toggle returns a range.
		if (tagVersionRange != null)
		{
			breakpointTagState.ContentProvider = new DebuggerBreakpointIndicatorTagContentProvider(tagVersionRange!);
		}
		return true;
	}
	public static bool CanToggleBreakpoint(TextSnapshotOffset snapshotOffset)
	{
		// IsNullOrWhiteSpace also covers null and empty, so blank and whitespace-only lines are
		// both rejected.
		if (string.IsNullOrEmpty(snapshotOffset.Line.Text) || string.IsNullOrWhiteSpace(snapshotOffset.Line.Text))
		{
			return false;
		}
		var document = snapshotOffset.Snapshot.Document as ActiproSoftware.Text.IEditorDocument;
		if (document == null)
		{
			return false;
		}
		if (!(document!.ParseData is ILLParseData))
		{
			return false;
		}
		var snapshot = snapshotOffset.Line.Snapshot;
		// The reader sits at column 0, so only the token at the start of the line is inspected; a
		// line whose code is followed by a comment still passes.
		var textReader = snapshot.GetReader(new TextPosition(snapshotOffset.Line.Index, 0));
		if (textReader.Token is MergableToken mergableToken && mergableToken.ClassificationType != null && mergableToken.ClassificationType!.Description == "Comment")
		{
			return false;
		}
		return true;
	}
	public static TextSnapshotOffset SetStatementByLine(ActiproSoftware.Text.IEditorDocument document, int lineIndex, int startOffset = 0, int endOffset = 0)
	{
		var snapshotRange = document!.CurrentSnapshot.Lines[lineIndex].SnapshotRange;
		// startOffset and endOffset count from the line start, and an endOffset of 0 means the
		// line end. For example, with a line spanning 100–130, offsets 4 and 10 give 104–110,
		// while 4 and 0 give 104–130.
		var range = new TextSnapshotRange(snapshotRange.Snapshot, snapshotRange.StartOffset + startOffset, (endOffset == 0) ? snapshotRange.EndOffset : (snapshotRange.StartOffset + endOffset));
		var result = new TextSnapshotOffset(range.Snapshot, range.EndOffset);
		// This marker uses a custom current-statement tag, whereas SetCurrentStatement sets the
		// range without one.
		var tagState = new CustomCurrentStatementIndicatorTag();
		document!.IndicatorManager.CurrentStatement.SetInstance(range, tagState);
		return result;
	}
	public static IEnumerable<int> GetBreakPointLines(ActiproSoftware.Text.IEditorDocument document)
	{
		// Runs lazily, so breakpoints are read when the caller enumerates, not when the method is
		// called.
		foreach (var current in document!.IndicatorManager.Breakpoints.GetInstances())
		{
			if (current.Tag.IsEnabled)
			{
				var lineIndex = current.VersionRange.Translate(document!.CurrentSnapshot).StartPosition.Line;
				yield return lineIndex + 1;
			}
		}
	}
}
