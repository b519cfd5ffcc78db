/*
 * Unknown is member 0, so a default status reads Unknown.
 */
namespace Renravio.Core.Sub.Models
{
    public enum AccessoryStatus
    {
        Unknown,
        Down,
        Up
    }

}
