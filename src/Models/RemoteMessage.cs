/*
 * Mutable carrier for one remote button event, exposing the remote, button, type and number.
 */
using RenravioInterfaces.Remotes;

namespace Renravio.Core.Sub.Models
{
    public class RemoteMessage : IRemoteMessage
    {
        public string RemoteId { get; set; }
        public RemoteButton Button { get; set; }
        public RemoteButtonType ButtonType { get; set; }
        public int ButtonNumber { get; set; }
    }
}
