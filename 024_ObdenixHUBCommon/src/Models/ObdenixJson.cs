/*
 * Partial model of an obdenix.json document. Only the data elements, the screen size and the
 * screens with their titles and controls are typed. Every other section is kept as an untyped
 * object or object list, so it can be read without modelling its contents.
 */
using System.Collections.Generic;

// The model classes contain only the members that are relevant for HUB.

namespace Obdenix.HUB.Common.Models
{
    public class ObdenixJson
    {
        public ObdenixData Data { get; set; }
        public List<object> Flows { get; set; }
        public ObdenixScreenSize ScreenSize { get; set; }
        public List<ObdenixScreen> Screens { get; set; }
        public List<object> Styles { get; set; }
        public List<object> Ressources { get; set; }
        public List<object> Properties { get; set; }
        public List<object> Events { get; set; }
        public List<object> Timers { get; set; }
        public object Browser { get; set; }
        public object ObdenixHubInfo { get; set; }
        public object PackageExplorerInfo { get; set; }
    }

    public class ObdenixScreenSize
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// Elements stay untyped, so callers must check the runtime type of each entry before using it.
    /// </summary>
    public class ObdenixData
    {
        public List<object> Elements { get; set; }
    }

    public class ObdenixScreen
    {
        public string Title { get; set; }
        public List<object> Controls { get; set; }
    }
}
