namespace Renravio.Core.Sub.Models
{
    /// <summary>
    /// Up and Down drive movement; Stop halts it mid-travel.
    /// </summary>
    public enum RelayFunctions
    {
        Up,
        Down,
        Stop

    }
}
