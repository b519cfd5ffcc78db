/*
 * Hub that reports the program's assembly version and a full JSON snapshot of the shared
 * SystemProgram.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Renravio.Core.Sub.Helpers;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Renravio.Core.Sub.SignalR;

public class Version : HubWithMetrics
{
    protected override string GetMetricLabel()
    {
        return "version";
    }

    /// <summary>
    /// typeof(Version) here is this hub class, not System.Version, so the version read is that of
    /// the assembly holding the hub.
    /// </summary>
    public Helpers.CwsResponse GetVersion()
    {
        return new Helpers.CwsResponse
        {
            Status = "Success",
            Message = new List<object> { typeof(Version).Assembly.GetName().Version.ToString() }
        };
    }

    public string GetVersionString()
    {
        return typeof(Version).Assembly.GetName().Version.ToString();
    }

    /// <summary>
    /// Serialized with Newtonsoft into one JSON string inside Message, so clients must parse it a
    /// second time.
    /// </summary>
    public Helpers.CwsResponse SyncState()
    {
       return new Helpers.CwsResponse
        {
            Status = "Success",
            Message = new List<object> { Newtonsoft.Json.JsonConvert.SerializeObject(Helpers.ProgramHelpers.Program) }
        };
    }
}
