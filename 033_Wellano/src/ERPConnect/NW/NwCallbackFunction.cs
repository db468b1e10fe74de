/*
 * Adapts an RFCCallbackFunction so the native RFC layer can run it as a server function while a
 * client call is in progress. Execute pulls imports and tables from the native function handle,
 * runs CallbackAction, then pushes exports and table rows back to that handle.
 */
using System;

namespace ERPConnect.NW
{
	internal class NwCallbackFunction : NwFunction
	{
		private readonly RFCCallbackFunction parent;

		protected override IRFCFunction Parent
		{
			get { return parent; }
		}

		protected override RFC_DIRECTION ExportDirection
		{
			get { return RFC_DIRECTION.RFC_EXPORT; }
		}

		protected override RFC_DIRECTION ImportDirection
		{
			get { return RFC_DIRECTION.RFC_IMPORT; }
		}

		protected override string FunctionName
		{
			get { return parent.Name; }
		}

		protected override RFCParameterCollection RfcChangings
		{
			// Returns a new empty collection on each read, so callback functions are described
			// without changing parameters.
			get { return new RFCParameterCollection(); }
		}

		internal Action CallbackAction { get; set; }

		protected NwCallbackFunction()
		{
		}

		internal NwCallbackFunction(
			RFCCallbackFunction parent,
			SAPEncodingInfo sendEncodingInfo, SAPEncodingInfo receiveEncodingInfo)
			: base(sendEncodingInfo, receiveEncodingInfo)
		{
			this.parent = parent ?? throw new ArgumentNullException("parent");
			// By default the parent's Callback runs with the parent itself as argument. The setter
			// lets the action be replaced before Execute runs.
			CallbackAction = () =>
			{
				parent.Callback(parent);
			};
		}

		internal void Execute(IntPtr function)
		{
			// The description must exist before values are read, because the parameter collections
			// are filled from it.
			MakeDescription(false);

			NwApi.GetValues(function, uniqueImports);
			NwApi.GetValues(function, tables, ReceiveEncodingInfo);

			uniqueImports.ReadValues(ReceiveEncodingInfo);

			CallbackAction();

			exports.WriteValues();
			tables.WriteValues();

			NwApi.SetValues(function, exports);

			// Old rows are removed before appending, so the native tables end up holding only the
			// rows the callback left in the managed tables.
			NwApi.DeleteAllRows(function, tables);
			NwApi.AppendValues(function, tables);
		}
	}
}
