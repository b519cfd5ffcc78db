/*
 * Keeps string values keyed by domain and item id; reads are awaited, and writes return nothing to
 * await.
 */
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface IStatePersistence
    {
        Task<string> GetAsync(string domain, string itemId);
        void SetFireAndForget(string domain, string itemId, string value);
    }
}
