// Stand-in for the controller: it loads the plug-in by constructing SystemConfig, keeps it
// running, and tells it the system is stopping on Ctrl+C or SIGTERM. Where the setting
// MainServiceUrl is given, it also stands in for the main service there: GET /api/dynamicsettings
// answers with stubs/dynamicsettings.json.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Renravio.Core.Sub;
using RenravioInterfaces;

var mainServiceUrl = new ConfigurationBuilder().AddEnvironmentVariables().AddCommandLine(args).Build()["MainServiceUrl"];
await using var mainService = mainServiceUrl == null ? null : WebApplication.Create(Array.Empty<string>());
if (mainService != null)
{
    mainService.Urls.Add(mainServiceUrl);
    mainService.MapGet("/api/dynamicsettings", () => Results.Text(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dynamicsettings.json")), "application/json"));
    await mainService.StartAsync();
}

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
