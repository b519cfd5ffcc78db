namespace Renravio.Core.Sub.SignalR.Groups
{
    /// <summary>
    /// Describes one group of displays and zones. GroupType is a free string, so nothing ties it to
    /// the constants below.
    /// </summary>
    public class GroupInfo
    {
        /// <summary>
        /// Known group type values; they are private, so callers cannot compare GroupType against
        /// them.
        /// </summary>
        private const string GroupTypeRoom = "room";
        private const string GroupTypeGroup = "group";
        private const string GroupTypeMultiTv = "multiTv";

        /// <summary>
        /// The Id of the group
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// This group's displays.
        /// </summary>
        public string[] DisplayIds { get; set; }
        /// <summary>
        /// This group's zones.
        /// </summary>
        public string[] ZoneIds { get; set; }
        /// <summary>
        /// This group's name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// This group's type.
        /// </summary>
        public string GroupType { get; set; }

        /// <summary>
        /// Whether users may change this group.
        /// </summary>
        public bool IsUserEditable { get; set; }
    }
}
