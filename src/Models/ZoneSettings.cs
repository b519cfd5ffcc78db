/*
 * Plain integer audio settings for a zone: startup level and ramp, volume cap, bass, treble.
 */
namespace Renravio.Core.Sub.Models
{
    public class ZoneSettings
    {
        public int StartupLevelPercent { get; set; }
        public int StartupRampSeconds { get; set; }
        public int MaxVolumePercent { get; set; }
        public int Bass { get; set; }
        public int Treble { get; set; }
    }
}
