/*
 * Mode names for lighting, kept as constants so every caller uses the same spelling.
 */
namespace Renravio.Core.Sub.Helpers
{
    public static class LightingHelpers
    {
        #region QSC Constants
        public const string ModeMono = "MONO";
        public const string ModeColor = "COLOR";
        public const string ModeCCT = "CCT";
        public const string ModeEffect = "EFFECT";
        #endregion
    }
}
