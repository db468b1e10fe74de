namespace Obdenix.Runtime.RuntimePageControls.Converters;

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using Obdenix.Runtime.RuntimePageControls.ViewModels;
using Obdenix.Controls.DataDebugger;

/// <summary>
/// A converter that filters logs based on a provided data debugger tree view node.
/// </summary>
public class LogsCollectionConverter : IMultiValueConverter
{
	/// <summary>
	/// Gets the default instance of the converter.
	/// </summary>
	public static LogsCollectionConverter Instance { get; } = new LogsCollectionConverter();

	/// <summary>
	/// Converts logs based on FunctionName or DataFlowName of the element within the specified tree view node.
	/// </summary>
	/// <param name="values">The first value is the log collection; the second is the tree view node.</param>
	/// <param name="targetType">Target type (not used).</param>
	/// <param name="parameter">Conversion parameter (not used).</param>
	/// <param name="culture">Culture info (not used).</param>
	/// <returns>Filtered collection of LogEntryViewModel.</returns>
	public object? Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture)
	{
		// Returning null when a binding has not produced both values leaves the target with no
		// items rather than throwing.
		if (values.Length < 2)
		{
			return null;
		}

		var logs = values[0] as ObservableCollection<LogEntryViewModel>;
		var commonElement = values[1] as DataDebuggerTreeViewNodeItem;

		if (logs == null || commonElement == null)
		{
			return null;
		}

		var commonElementObject = commonElement.Object;

		var commonElementFunctionName = string.Empty;
		var commonElementDataFlowName = string.Empty;

		// Only these four node kinds set a filter name; any other node leaves both names empty,
		// and the result is then an empty collection.
		switch (commonElement.Type)
		{
			case DataDebuggerTreeViewNodeItemTypes.ScriptTimerNode:
				if (commonElementObject is Timer timer)
				{
					commonElementFunctionName = timer.ScriptFuncName;
				}

				break;
			case DataDebuggerTreeViewNodeItemTypes.PageFunctionNode:
				if (commonElementObject is FunctionScript functionScript)
				{
					commonElementFunctionName = functionScript.Name;
				}

				break;
			case DataDebuggerTreeViewNodeItemTypes.PageEventNode:
				if (commonElementObject is Event eventScript)
				{
					commonElementFunctionName = eventScript.ScriptFuncName;
				}

				break;
			case DataDebuggerTreeViewNodeItemTypes.DataflowQueryListElementNode:
				if (commonElementObject is QueryListElement queryListElement)
				{
					commonElementDataFlowName = queryListElement.Name;
				}

				break;
		}

		// A new collection is built on each call, so later changes to the source logs do not show
		// here until the binding converts again.
		var result = new ObservableCollection<LogEntryViewModel>();
		foreach (var logMessage in logs)
		{
			// The function name takes precedence; a node never sets both names, so only one branch
			// applies per call.
			if (commonElementFunctionName.IsNotNullOrWhiteSpace())
			{
				// Entries without error parameters or without the key are skipped; the comparison
				// is ordinal and case-sensitive.
				if (logMessage.ErrorDetails.ErrorParameters?.TryGetValue("FunctionName", out var functionNameValue) == true)
				{
					if (functionNameValue is string functionName && !string.IsNullOrEmpty(functionName) && commonElementFunctionName == functionName)
					{
						result.Add(logMessage);
					}
				}
			}
			else if (commonElementDataFlowName.IsNotNullOrWhiteSpace())
			{
				if (logMessage.ErrorDetails.ErrorParameters?.TryGetValue("DataFlowName", out var dataFlowValue) == true)
				{
					if (dataFlowValue is string dataFlowName && !string.IsNullOrEmpty(dataFlowName) && commonElementDataFlowName == dataFlowName)
					{
						result.Add(logMessage);
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Not supported.
	/// </summary>
	public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
	{
		throw new NotSupportedException("ConvertBack is not supported.");
	}
}
