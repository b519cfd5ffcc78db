using System.Collections.Generic;

namespace Renravio.Core.Sub.SignalR.Groups
{
    /// <summary>
    /// Reports the source each zone and display is showing; the dictionaries map a zone or display
    /// id to a source id.
    /// </summary>
    public class GroupStatus
    {
        /// <summary>
        /// Current selected source in group.
        /// </summary>
        public string currentSourceId { get; set; }
        /// <summary>
        /// Dictionary of sources by zoneIds
        /// </summary>
        public Dictionary<string, string> zoneCurrentSources { get; set; }
        /// <summary>
        /// Dictionary of sources by displayIds
        /// </summary>
        public Dictionary<string, string> displayCurrentSources { get; set; }
    }
}
