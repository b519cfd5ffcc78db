/*
 * Models the on-screen control layout for a source. It is made of boolean switches, a button size
 * and nested groups for transports and info-text labels. These classes have no JsonProperty
 * attributes, so serializers match their members by their own names.
 */
using Newtonsoft.Json;

namespace Renravio.Core.Sub.ConfigFile
{
    public class ControlsOption
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public bool ColorButtons { get; set; }
        public bool Favorites { get; set; }
        public bool Keypad { get; set; }
        public bool SoloMenu { get; set; }
        public bool SoloBack { get; set; }
        public bool ControlButtons { get; set; }
        public int ControlButtonSize { get; set; }
        public bool DPad { get; set; }
        public bool InfoText { get; set; }
        /// <summary>
        /// The nested groups have no initializers and stay null unless the input provides them.
        /// Readers must allow for that.
        /// </summary>
        public DPadButtons DPadButtons { get; set; }
        public Transports Transports { get; set; }
        public ControlButtonSettings ControlButtonSettings { get; set; }
        public DPadButtonSettings DPadButtonSettings { get; set; }
        public InfoTextNames InfoTextNames { get; set; }
    }
    public class Transports
    {
        /// <summary>
        /// Each flag enables one transport button.
        /// </summary>
        public bool Previous { get; set; }
        public bool Rewind { get; set; }
        public bool Pause { get; set; }
        public bool Play { get; set; }
        public bool Stop { get; set; }
        public bool FastForward { get; set; }
        public bool Next { get; set; }
        public bool Record { get; set; }
    }
    public class InfoTextNames
    {
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
    }
    /// <summary>
    /// Layout settings named by ControlsOption; the config carries them but nothing reads a member.
    /// </summary>
    public class DPadButtons
    {
    }
    /// <summary>
    /// Empty, so any keys under it in the input have no member to fill and are dropped when
    /// deserialized.
    /// </summary>
    public class ControlButtonSettings
    {
    }
    /// <summary>
    /// Also empty, with the same effect on keys given under it.
    /// </summary>
    public class DPadButtonSettings
    {
    }
}
