using Obdenix.ExtensionKit.Hosting.Core;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Obdenix.ExtensionKit.Hosting
{
	/// <summary>
	/// A proxy for extension related tasks concerning custom list definitions.
	/// </summary>
	[SupportedOSPlatform("windows")]
	public class CustomListProxy : ProxyBase, ICustomListProxy
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomListProxy"/> class.
		/// </summary>
		/// <param name="pipe">
		/// An object to handle communication with the extension process.
		/// </param>
		/// <param name="definition">
		/// The definition of the custom list.
		/// </param>
		/// <param name="iconString">
		/// A string containing the icon of the custom list.
		/// </param>
		public CustomListProxy(ExtensionPipeServer pipe, CustomListDefinition definition, string iconString)
			: base(pipe)
		{
			this.IconString = iconString;
			// IconString is stored before the check, but a null definition still makes the
			// constructor throw.
			this.Definition = definition.GetOrThrowIfNull(nameof(definition));
		}


		/// <summary>
		/// Gets the custom list icon string.
		/// </summary>
		public string IconString { get; }

		/// <summary>
		/// Gets the custom list definition.
		/// </summary>
		public CustomListDefinition Definition { get; }

		/// <summary>
		/// Executes a custom list setup task.
		/// </summary>
		/// <param name="data">The data of an instance of a custom list.</param>
		/// <returns>TRUE, if the setup task is completed successfully, otherwise FALSE.</returns>
		public Task<bool> SetupAsync(CustomListData data)
		{
			// Every custom list request uses a fixed 30000 ms (30 s) timeout for the pipe call.
			return Pipe.SetupCustomListAsync(this.Definition.ID, data, 30000);
		}

		/// <summary>
		/// Executes a custom list cleanup task.
		/// </summary>
		/// <param name="data">The data of an instance of a custom list.</param>
		/// <returns>TRUE, if the cleanup process is completed successfully, otherwise FALSE.</returns>
		public Task<bool> CleanupAsync(CustomListData data)
		{
			return Pipe.CleanupCustomListAsync(this.Definition.ID, data, 30000);
		}

		/// <summary>
		/// Executes a custom list check task.
		/// </summary>
		/// <param name="data">The data of an instance of a custom list.</param>
		/// <returns>TRUE, if the passed data are valid, otherwise FALSE.</returns>
		public Task<bool> CheckDataAsync(CustomListData data)
		{
			return
				Pipe.CheckCustomListDataAsync(this.Definition.ID, data, 30000);
		}

		/// <summary>
		/// Executes a task to receive all columns of the specified custom list.
		/// </summary>
		/// <param name="data">The data of an instance of a custom list.</param>
		/// <returns>The columns of the custom list.</returns>
		public Task<CustomListColumnCollection> GetColumnsAsync(CustomListData data)
		{
			return Pipe.GetCustomListColumnsAsync(this.Definition.ID, data, 30000);
		}

		/// <summary>
		/// Executes a task to receive all items of the specified custom list.
		/// </summary>
		/// <param name="data">The data of an instance of a custom list.</param>
		/// <returns>The items of the custom list.</returns>
		public Task<CustomListObjectElementCollection> GetItemsAsync(CustomListData data)
		{
			return Pipe.GetCustomListItemsAsync(this.Definition.ID, data, 30000);
		}

		/// <summary>
		/// Executes a task to receive a set of dynamic functions of the specified custom list.
		/// </summary>
		/// <param name="data">The data of an instance of a custom list.</param>
		/// <returns>The dynamic functions of the custom list.</returns>
		public Task<CustomListFunctionDefinitionCollection> GetDynamicFunctionsAsync(CustomListData data)
		{
			return Pipe.GetCustomListDynamicFunctionsAsync(this.Definition.ID, data, 30000);
		}

		/// <summary>
		/// Executes a task to receive the result of a custom list function.
		/// </summary>
		/// <param name="data">The data of an instance of a custom list.</param>
		/// <param name="context">The information needed to execute a custom list function.</param>
		/// <returns>The result of the executed custom list function.</returns>
		public Task<CustomListExecuteReturnContext> ExecuteFunctionAsync(CustomListData data, CustomListExecuteParameterContext context)
		{
			return Pipe.ExecuteCustomListFunctionAsync(this.Definition.ID, data, context, 30000);
		}
	}
}
