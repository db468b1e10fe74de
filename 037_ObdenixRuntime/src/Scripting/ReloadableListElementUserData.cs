using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// User data encapsulating <see cref="ReloadableListElement"/> references.
    /// </summary>
    public class ReloadableListElementUserData : ReloadableListElementUserData<ReloadableListElement>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReloadableListElementUserData" /> class.
        /// </summary>
        /// <param name="value">
        /// The list element.
        /// </param>
        public ReloadableListElementUserData(ReloadableListElement value) : base(value)
        {
        }
    }

    /// <summary>
    /// User data encapsulating <see cref="ReloadableListElement"/> references.
    /// </summary>
    public abstract class ReloadableListElementUserData<T> : ListElementBaseUserData<T> 
        where T : ReloadableListElement
    {
        /// <summary>
        /// Gets/sets the maximum number of items.
        /// </summary>
        [MoonSharpVisible(true)]
        public int MaxItems
        {
            get => Value.MaxItems;
            set => Value.MaxItems = value;
        }

        /// <summary>
        /// Gets/sets a value indicating whether automatic reloading is enabled.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool IsEnabled
        {
            get => Value.IsEnabled;
            set => Value.IsEnabled = value;
        }

        /// <summary>
        /// Gets/sets an automated reload interval in the format hh:mm:ss (leave empty to disable reload).
        /// </summary>
        [MoonSharpVisible(true)]
        public string ReloadInterval
        {
            get => Value.ReloadInterval;
            set => Value.ReloadInterval = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReloadableListElementUserData" /> class.
        /// </summary>
        /// <param name="value">
        /// The list element.
        /// </param>
        public ReloadableListElementUserData(T value) : base(value)
        {
        }

        /// <summary>
        /// Reloads the data of the flow/data source.
        /// </summary>
        /// <param name="triggerFlows">Indicates whether flows instances referring this instance
        /// (given by <see cref="DataElement.Flow"/>) shall be reloaded as well (those flows
        /// referring the same data source as this instance via relative references).</param>
        [MoonSharpVisible(true)]
        public void Reload(bool triggerFlows = false)
        {
            // A null flow id reloads the referring flows as well, while Guid.Empty restricts the
            // reload to this element; the returned task is not awaited.
            if (triggerFlows)
                Value.ReloadAsync(default(Guid?));
            else
                Value.ReloadAsync(Guid.Empty);
        }

        /// <summary>
        /// Reloads the data of the flow/data source.
        /// </summary>
        /// <param name="triggerFlows">Indicates whether flows instances referring this instance
        /// (given by <see cref="DataElement.Flow"/>) shall be reloaded as well (those flows
        /// referring the same data source as this instance via relative references).</param>
        [MoonSharpVisible(true)]
        public void ReloadAndAwait(bool triggerFlows = false)
        {
            bool reloadDone = false;
            if (Value is QueryListElement query)
            {
                // Queries use ReloadQueryAsync instead of the general reload. The work runs on the
                // thread pool, and the script thread blocks for at most 60 seconds.
                reloadDone = System.Threading.Tasks.Task.Run(async () => await query.ReloadQueryAsync(triggerFlows ? null : Guid.Empty).ConfigureAwait(false)).Wait(TimeSpan.FromSeconds(60));
            }
            else
            {
                reloadDone = System.Threading.Tasks.Task.Run(async () => await Value.ReloadAsync(triggerFlows ? null : Guid.Empty).ConfigureAwait(false)).Wait(TimeSpan.FromSeconds(60));
            }
            
            // A timeout is reported as a script error, but the reload keeps running in the
            // background.
            if (!reloadDone)
                throw new ScriptRuntimeException($"cannot reload the dataflow ({((DataElement)Value)?.Name ?? "?"}), may cause a deadlock when loading");
        }

        /// <summary>
        /// Reloads the data of the flow/data source (on background thread).
        /// </summary>
        /// <param name="triggerFlows">Indicates whether flows instances referring this instance
        /// (given by <see cref="DataElement.Flow"/>) shall be reloaded as well (those flows
        /// referring the same data source as this instance via relative references).</param>
        [MoonSharpVisible(true)]
        public void ReloadAsync(bool triggerFlows = false)
        {
            // Same flow-id convention as Reload, but the work runs on a background thread and is
            // not awaited.
            if (triggerFlows)
                Value.ReloadOnBackgroundThreadAsync(default(Guid?));
            else
                Value.ReloadOnBackgroundThreadAsync(Guid.Empty);
        }
    }
}
