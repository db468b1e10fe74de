/*
 * Empty abstract base class with only a protected parameterless constructor.
 */
namespace Obdenix.HUB.BLL.Services
{
    public abstract class BaseService
    {
        protected BaseService()
        {
        }
    }
}
