/*
 * Starts the program under test once for the "program" collection and gives tests ways to reach
 * it. The constructor puts the URL, site config and a new temporary data folder into environment
 * variables before it builds SystemConfig. It then routes Serilog to this instance, and Emit
 * collects every event in LogEvents. Tests open hub connections with Connect, read metric values
 * with Metric and poll with Until. Dispose raises SystemStoping on the events object given to
 * SystemConfig.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.SignalR.Client;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub;
using RenravioInterfaces;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// Starts the program once, the way the controller does: SystemConfig with the test site config on
/// a free port. The log is captured so tests can read what a hub call logged.
/// </summary>
public sealed class ProgramFixture : IDisposable, ILogEventSink
{
    public string BaseUrl { get; }
    public List<LogEvent> LogEvents { get; } = new();
    private readonly TestEvents _events = new();

    public ProgramFixture()
    {
        BaseUrl = $"http://127.0.0.1:{FreePort()}";
        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", BaseUrl);
        Environment.SetEnvironmentVariable("SiteConfig", Path.Combine(AppContext.BaseDirectory, "test-site.json"));
        Environment.SetEnvironmentVariable("DataFolder", Directory.CreateTempSubdirectory("sub-program-").FullName);

        // The SystemConfig object is discarded; only what its constructor does matters here.
        _ = new SystemConfig(_events, new TestInformation());
        Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().Enrich.FromLogContext().WriteTo.Sink(this).CreateLogger();
    }

    public static int FreePort()
    {
        // Binding to port 0 lets the OS pick a free port, which is read back and released so the
        // program can bind to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>The reply's message entry as JSON.</summary>
    public static JsonElement At(CwsResponse response, int index = 0) => (JsonElement)response.Message![index]!;

    /// <summary>Waits until the condition holds; fails after the given seconds.</summary>
    public static async Task Until(Func<Task<bool>> condition, int seconds = 10)
    {
        // The condition is checked first, then the deadline, then the loop sleeps 50 ms, so the
        // default 10 s allows about 200 polls.
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !await condition(); await Task.Delay(50))
            Assert.True(DateTime.UtcNow < end, "condition not met in time");
    }

    public static Task Until(Func<bool> condition, int seconds = 10) => Until(() => Task.FromResult(condition()), seconds);

    public void Emit(LogEvent logEvent)
    {
        // Locked because the logger can call Emit from several threads at once.
        lock (LogEvents) LogEvents.Add(logEvent);
    }

    public async Task<HubConnection> Connect(string hub)
    {
        var connection = new HubConnectionBuilder().WithUrl($"{BaseUrl}/{hub}").Build();
        await connection.StartAsync();
        return connection;
    }

    public async Task<double> Metric(string name)
    {
        using var http = new HttpClient();
        var text = await http.GetStringAsync($"{BaseUrl}/metrics");
        // Matches a whole line of the form "name value", so a series written with labels after the
        // name does not match; a missing metric yields NaN.
        var match = Regex.Match(text, "^" + Regex.Escape(name) + @" (\S+)$", RegexOptions.Multiline);
        return match.Success ? double.Parse(match.Groups[1].Value) : double.NaN;
    }

    public void Dispose() => _events.Stop();

    internal class TestEvents : ISystemEvents
    {
        public event EventHandler SystemStoping;
        public void Stop() => SystemStoping?.Invoke(this, EventArgs.Empty);
    }

    private class TestInformation : ISystemInformation
    {
        /// <summary>
        /// The application number handed to SystemConfig.
        /// </summary>
        public int ApplicationNumber => 2;
    }
}

/// <summary>
/// Binds the "program" collection name to a single ProgramFixture shared by every test class in
/// that collection.
/// </summary>
[CollectionDefinition("program")]
public class ProgramCollection : ICollectionFixture<ProgramFixture>
{
}
