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
