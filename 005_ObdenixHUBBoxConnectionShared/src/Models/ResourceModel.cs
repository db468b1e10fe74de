/*
 * A resource entry with ID, path, file and source, plus its own read and write flags.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class ResourceModel
    {
        public string Id { get; set; }
        public string Path { get; set; }
        public string File { get; set; }
        public string Source { get; set; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
    }
}
