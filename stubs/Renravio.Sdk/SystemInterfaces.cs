// Stand-in for the controller SDK's system interfaces: the controller hands these to SystemConfig.
namespace RenravioInterfaces;

public interface ISystemEvents
{
    event EventHandler SystemStoping;
}

public interface ISystemInformation
{
    int ApplicationNumber { get; }
}

/// <summary>The area's do-not-disturb and cleaning state (the plug-in implements it).</summary>
public interface IAreaState
{
}

/// <summary>The controller's program options.</summary>
public interface IProgramOptions
{
}
