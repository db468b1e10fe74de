/*
 * Holds a user group key, a PbexPath and a gallery environment id, all optional strings.
 */
#pragma warning disable CS8632
namespace Obdenix.HUB.Data.Models
{
    public class Environment
    {
        public int EnvironmentId { get; set; }
        public string? UserGroupKey { get; set; }
        public string? PbexPath { get; set; }
        public string? GalleryEnvironmentId { get; set; }
    }
}
