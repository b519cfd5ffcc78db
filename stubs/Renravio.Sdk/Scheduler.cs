// Stand-in for the controller SDK's scheduler types (RenravioInterfaces, RenravioInterfaces.Scheduler).
namespace RenravioInterfaces.Scheduler
{
    public interface ISleepTimerDto
    {
    }
}

namespace RenravioInterfaces
{
    /// <summary>
    /// One action of a scheduled event: its type and its parameters.
    /// </summary>
    public class ActionsObject
    {
        public string Type { get; set; }
        public List<string> Parameters { get; set; } = new();
        public Dictionary<string, string> Options { get; set; } = new();
    }
}
