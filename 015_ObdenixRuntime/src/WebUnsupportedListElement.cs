/*
 * Represents list data sources of any element type other than custom list: validation accepts
 * every configuration, and reloading loads nothing and reports false.
 */
using System;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    sealed class WebUnsupportedListElement : ReloadableListElement
    {
        protected override void Validate()
        {            
        }

        protected override Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            return Task.FromResult(false);
        }
    }
}
