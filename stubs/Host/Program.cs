// Stand-in for the controller: it loads the plug-in by constructing SystemConfig, keeps it
// running, and tells it the system is stopping on Ctrl+C or SIGTERM.
using Renravio.Core.Sub;
using RenravioInterfaces;

var events = new HostEvents();
var config = new SystemConfig(events, new HostInformation());
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.Set();
};
using var terminate = System.Runtime.InteropServices.PosixSignalRegistration.Create(
    System.Runtime.InteropServices.PosixSignal.SIGTERM, c =>
    {
        c.Cancel = true;
        stop.Set();
    });
stop.Wait();
events.Stop();

internal class HostEvents : ISystemEvents
{
    public event EventHandler SystemStoping;

    public void Stop() => SystemStoping?.Invoke(this, EventArgs.Empty);
}

internal class HostInformation : ISystemInformation
{
    public int ApplicationNumber => 1;
}
