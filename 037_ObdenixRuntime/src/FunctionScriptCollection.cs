using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Contains a list of <see cref="FunctionScript"/> instances.
    /// </summary>
    public class FunctionScriptCollection : DataCollection<FunctionScript>
    {
        /// <summary>
        /// Gets the <see cref="FunctionScript"/> data element with the specified name from this collection.
        /// Name comparisons are not case-sensitive.
        /// </summary>
        /// <param name="id">
        /// The name of the function script.
        /// </param>
        /// <returns>
        /// Returns the matching <see cref="FunctionScript"/> instance.
        /// </returns>
        public FunctionScript this[string id] => GetByStringSelector(id, c => c.Name);

        /// <summary>
        /// API functions are those both shared and marked visible to users.
        /// </summary>
        public List<FunctionScript> GetApiFunctions()
        {
            return this.Where(f => f.IsSharedFunction && f.IsUserVisible).ToList();
        }
    }
}
