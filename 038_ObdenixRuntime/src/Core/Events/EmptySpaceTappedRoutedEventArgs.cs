/*
 * Routed event arguments for a tap on empty space, carrying only the start time, which MoonSharp
 * scripts can read.
 */
using MoonSharp.Interpreter.Interop;
using System;
using System.Windows;

namespace Obdenix.Runtime.Core.Events
{
	public class EmptySpaceTappedRoutedEventArgs: RoutedEventArgs
	{

		[MoonSharpVisible(true)]
		public DateTime StartTime { get; }

		public EmptySpaceTappedRoutedEventArgs(DateTime startTime, RoutedEvent routedEvent, object source) : base(
			routedEvent, source)
		{
			StartTime = startTime;
		}
	}
}
