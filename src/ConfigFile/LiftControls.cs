/*
 * JSON model for a display's lift and screen, with flags for which parts exist and one relay
 * setting per direction.
 */
using Newtonsoft.Json;
using Renravio.Core.Sub.Interfaces;

namespace Renravio.Core.Sub.ConfigFile
{
    public class LiftControls
    {
        [JsonProperty("HasLift")]
        public bool HasLift {  get; set; }
        [JsonProperty("HasScreen")]
        public bool HasScreen { get; set; }
        /// <summary>
        /// The JSON key differs from the property name: "LiftUp" fills LiftUpControls, and the
        /// other three directions follow the same pattern.
        /// </summary>
        [JsonProperty("LiftUp")]
        public DisplayRelayConfig LiftUpControls { get; set; }
        [JsonProperty("LiftDown")]
        public DisplayRelayConfig LiftDownControls { get; set; }
        [JsonProperty("ScreenUp")]
        public DisplayRelayConfig ScreenUpControls { get; set; }
        [JsonProperty("ScreenDown")]
        public DisplayRelayConfig ScreenDownControls { get; set; }

    }

    /// <summary>
    /// One relay action: the relay id, whether it pulses, and a pulse time.
    /// </summary>
    public class DisplayRelayConfig
    {
        [JsonProperty("RelayId")]
        public string RelayId {  get; set; }
        [JsonProperty("Pulse")]
        public bool Pulse { get; set; }
        [JsonProperty("PulseTime")]
        public int PulseTime { get; set; }
    }
}
