/*
 * Routed event arguments for a tapped appointment. MoonSharpVisible exposes each property to
 * MoonSharp scripts.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Scripting;
using System;
using System.Windows;

namespace Obdenix.Runtime.Core.Events
{
	public class AppointmentTappedRoutedEventArgs: RoutedEventArgs
	{
		[MoonSharpVisible(true)]
		public int RowIndex { get; }
		
		[MoonSharpVisible(true)]
		public string Subject { get; }
		
		[MoonSharpVisible(true)] 
		public DateTime StartTime { get; }
		
		[MoonSharpVisible(true)] 
		public DateTime EndTime { get; }
		
		[MoonSharpVisible(true)]
		public ObjectElementUserData DataRow { get; }
		

		/// <summary>
		/// Stores each value as given, without checks; the routed event and source go to
		/// RoutedEventArgs.
		/// </summary>
		public AppointmentTappedRoutedEventArgs(int rowIndex, string subject, DateTime startTime, DateTime endTime, ObjectElementUserData dataRow, RoutedEvent routedEvent, object source) : base(
			routedEvent, source)
		{
			RowIndex = rowIndex;
			Subject = subject;
			StartTime = startTime;
			EndTime = endTime;
			DataRow = dataRow;
		}
	}
}
