/*
 * Builds the climate lookups and the outdoor-device dictionaries from the site config and answers
 * queries and updates on them. Each device kind goes through BuildPart into its own dictionary,
 * keyed by a GUID id; then the fire features, water features, air-flow systems and entry systems
 * are gathered a second time into Devices, which the generic device getters and UpdateDeviceData
 * use. Climate zones are filled by Build before BuildDevices runs.
 */
using Renravio.Core.Sub.ConfigFile;
using RenravioInterfaces;
using RenravioInterfaces.Climate;
using RenravioInterfaces.Devices;

namespace Renravio.Core.Sub.Program;

/// <summary>
/// Climate zones and the outdoor devices: fire and water features, air-flow systems, entry systems
/// and doorbells. The configured device classes are the devices: they keep their own state.
/// </summary>
public partial class SystemProgram
{
    public Dictionary<string, IDevice> Devices { get; } = new();
    public Dictionary<string, IFireFeature> FireFeatures { get; } = new();
    public Dictionary<string, IWaterFeature> WaterFeatures { get; } = new();
    public Dictionary<string, IAirFlowSystem> AirFlowSystems { get; } = new();
    public Dictionary<string, IEntrySystem> EntrySystems { get; } = new();
    public Dictionary<string, IDoorbell> Doorbells { get; } = new();

    private void BuildDevices(VirtualRgpConfigModel config)
    {
        BuildPart(config.FireFeatures, f => f.Id, f => f, FireFeatures,
            _initialization.ReportFireFeatureFailure, _initialization.MarkFireFeaturesSystemCompleted);
        BuildPart(config.WaterFeatures, f => f.Id, f => f, WaterFeatures,
            _initialization.ReportWaterFeatureFailure, _initialization.MarkWaterFeaturesSystemCompleted);
        BuildPart(config.AirFlowSystems, a => a.Id, a => a, AirFlowSystems,
            _initialization.ReportAirFlowSystemFailure, _initialization.MarkAirFlowSystemsCompleted);
        BuildPart(config.EntrySystems, e => e.Id, e => e, EntrySystems,
            _initialization.ReportEntrySystemFailure, _initialization.MarkEntrySystemsCompleted);
        // Doorbells have no report or mark calls of their own, so their failure reasons and
        // completion flag are written straight into the start-up state.
        var state = _initialization.GetState();
        BuildPart(config.Doorbells, d => d.Id, d => d, Doorbells,
            (id, reason) => state.DoorbellBuildFailureReasons[id] = reason, success => state.DoorbellBuildCompleted = success);
        // Doorbells are left out, so GetDeviceInfo and UpdateDeviceData never see them; an id
        // shared by two kinds keeps the later kind, since BuildPart assigns by indexer.
        var devices = FireFeatures.Values.Cast<IDevice>().Concat(WaterFeatures.Values)
            .Concat(AirFlowSystems.Values).Concat(EntrySystems.Values);
        BuildPart(devices, d => d.Id, d => d, Devices,
            _initialization.ReportDeviceFailure, _initialization.MarkDevicesSystemCompleted);
    }

    public object GetClimateZones() => ClimateZones.Values.ToList();

    public Task<object> GetClimateZoneInfo(string climateId)
    {
        // Unlike GetDeviceInfo, which yields null, an unknown climate id throws here.
        if (!ClimateZones.TryGetValue(climateId, out var zone))
            throw new KeyNotFoundException($"Climate zone {climateId} not found.");
        return Task.FromResult<object>(zone);
    }

    public async Task<bool> UpdateClimateZoneData(ClimateZoneDto data)
    {
        if (!ClimateZones.TryGetValue(data.Id, out var zone))
            return false;
        // A failure inside the zone's update propagates to the caller instead of returning false.
        await zone.Update(data);
        return true;
    }

    public List<IDevice> GetDevices() => Devices.Values.ToList();

    public Task<IDevice> GetDeviceInfo(string deviceId)
        => Task.FromResult(Devices.GetValueOrDefault(deviceId));

    /// <summary>
    /// Applies the fields the update sets; false when no device has the id.
    /// </summary>
    public Task<bool> UpdateDeviceData(DeviceDto updateInfo)
    {
        if (!Devices.TryGetValue(updateInfo.Id, out var device))
            return Task.FromResult(false);
        // A null field keeps the current value, while an empty string replaces it.
        device.Name = updateInfo.Name ?? device.Name;
        device.Metadata = updateInfo.Metadata ?? device.Metadata;
        _log.Information("Device {Id} updated with {@Data}", updateInfo.Id, updateInfo);
        return Task.FromResult(true);
    }
}
