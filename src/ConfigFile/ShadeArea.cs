/*
 * JSON model for a shade area: the area's own ids plus lists of loads and presets. Each load and
 * preset has its own control id, options and metadata.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Renravio.Core.Sub.ConfigFile
{
    public class ShadeAreaJson
    {
        public string Id { get; set; }
        public string ShadeId { get; set; }
        public string Name { get; set; }
        public string ControlId { get; set; }
        /// <summary>
        /// Loads and Presets have no initializer, so they are null when absent from the JSON,
        /// unlike the dictionaries, which start empty.
        /// </summary>
        public List<ShadeAreaLoadJson> Loads { get; set; }
        public List<ShadeAreaPresetJson> Presets { get; set; }
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }

    public class ShadeAreaLoadJson
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ControlId { get; set; }
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }

    public class ShadeAreaPresetJson
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ControlId { get; set; }
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }
}
