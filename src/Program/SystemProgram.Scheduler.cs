using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Helpers;
using RenravioInterfaces;
using RenravioInterfaces.Scheduler;

namespace Renravio.Core.Sub.Program;

/// <summary>
/// Scheduled events: the controller's scheduler keeps them and hands each due one to the program;
/// the light fades their actions start; this processor's id and the site's position and time zone
/// (site config keys ProcessorId, Latitude, Longitude, TimeZone).
/// </summary>
public partial class SystemProgram
{
    private TriggerHandler _triggerHandler;
    public ScheduleService Scheduler { get; private set; }
    public string ProcessorId { get; private set; }

    private void BuildScheduler(VirtualRgpConfigModel config)
    {
        ProcessorId = config.ProcessorId;
        ProgramHelpers.Latitude = config.Latitude;
        ProgramHelpers.Longitude = config.Longitude;
        if (!string.IsNullOrEmpty(config.TimeZone))
            ProgramHelpers.TimeZone = TimeZoneInfo.FindSystemTimeZoneById(config.TimeZone);
        _triggerHandler = new TriggerHandler(this);
        Scheduler = new ScheduleService(e => TriggerScheduleEvent(e), ProgramHelpers.TimeZone);
    }

    /// <summary>
    /// Runs the event's actions in order through the program's one TriggerHandler; a disabled
    /// event only when overridden. Due events come here from the scheduler, not overridden.
    /// </summary>
    public Task TriggerScheduleEvent(ScheduleObject trigger, bool overrideEnabled = false)
        => _triggerHandler.TriggerScheduleEvent(trigger, overrideEnabled);

    /// <summary>
    /// Fades a lighting load to a level. Parameters: load id, level (percent; the load's own units
    /// for LIGHTING_LOAD_ACTUAL), fade time (seconds). The load runs the fade on the clock; a new
    /// level ends it where it is.
    /// </summary>
    public Task HandleLightLevelFade(ActionsObject action)
    {
        var loadId = action.Parameters[0];
        var load = LightsAndShades.Values.First(a => a.Loads.ContainsKey(loadId)).Loads[loadId];
        var level = Convert.ToInt32(action.Parameters[1]);
        var seconds = Convert.ToInt32(action.Parameters[2]);
        if (action.Type.ToUpper() == TriggerHandler.LightingLoadActualTrigger)
            load.SetLevel(level, seconds);
        else
            load.SetLevelPercent(level, seconds);
        _log.Information("Fade of load {LoadId} to {Level} ({Type}) over {Seconds}s", loadId, level, action.Type, seconds);
        return Task.CompletedTask;
    }
}
