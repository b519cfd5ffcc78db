using System;
using Renravio.Core.Sub.Helpers;
using RenravioInterfaces;

namespace Renravio.Core.Sub;

public class SystemConfig : ISystemConfig
{
    private readonly Serilog.ILogger _log;

    public SystemConfig(ISystemEvents sysEvents, ISystemInformation sysInfo)
    {
        try
        {
            RenravioCoreMetrics.InitializeMetrics();

            _log = Serilog.Log.ForContext<SystemConfig>();
            SystemEvents = sysEvents;
            SystemInformation = sysInfo;
            SystemEvents.SystemStoping += SystemEventsOnSystemStoping;

            ApplicationSlot = (uint)SystemInformation.ApplicationNumber;
        }
        catch (Exception e)
        {
            _log.Error(e.InnerException, "Unable to boot System");
        }
    }

    private void SystemEventsOnSystemStoping(object? sender, EventArgs e)
    {
    }

    #region Config Components

    public string LicenseKey { get; set; }

    public bool ValidateLicense()
    {
        return true;
    }

    uint ApplicationSlot { get; }

    private ISystemInformation SystemInformation { get; set; }
    private ISystemEvents SystemEvents { get; set; }

    private ConfigFile.SourceMainConfig SourceFile { get; set; }

    #endregion

    private void ProgramOnUpdateMainSources(object? sender, EventArgs e)
    {
        UpdateSources();
    }

    private void UpdateSources()
    {
        ProgramHelpers.Program.UpdateMainSourceConfig(SourceFile);
    }
}
