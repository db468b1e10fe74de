/*
 * Describes one visualization stored on a box: its id, version, definition, title, description,
 * upload time, card, required runtime and designer versions, resolution, and whether it is the
 * current one. Every value except IsCurrent is a string.
 */
using System;
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class ObdenixVisualizationItemResponse
    {
        public ObdenixVisualizationItemResponse()
        {
        }

        public string Id { get; set; }
        public string Version { get; set; }
        public string Definition { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string UploadTime { get; set; }
        public string Card { get; set; }
        public string RequiredRuntimeVersion { get; set; }
        public string CreatedDesignerVersion { get; set; }
        public string Resolution { get; set; }
        public bool IsCurrent { get; set; }
    }
}
