namespace Renravio.Core.Sub.Models
{
    /// <summary>
    /// Up and Down drive movement; Stop halts it mid-travel. DisplayPowerOn and DisplayPowerOff name
    /// a display's up and down relays (its lift's, else its screen's).
    /// </summary>
    public enum RelayFunctions
    {
        Up,
        Down,
        Stop,
        DisplayPowerOn,
        DisplayPowerOff

    }
}
