/*
 * Requires a string Value and a read-only IsValid flag from implementers.
 */
namespace Renravio.Core.Sub.Models
{
    public interface IStronglyTypedId
    {
        public string Value { get; }
        public bool IsValid { get; }
    }
}
