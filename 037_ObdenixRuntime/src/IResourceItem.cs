/*
 * Reports whether a resource ID has changed and updates an item from a new resource.
 */
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public interface IResourceItem
    {
        bool HasResourceIDChanged();

        Task UpdateResourceAsync(Resource resource);
    }
}
