/*
 * Looks up resources by their ID and adds new ones to the manager.
 */
namespace Obdenix.Runtime
{
    public interface IResourceManager
    {
        Resource GetResourceByID(string resourceID);

        void AddResource(Resource resource);
    }
}
