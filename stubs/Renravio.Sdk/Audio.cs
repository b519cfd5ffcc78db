// Stand-in for the controller SDK's audio interfaces (RenravioInterfaces).
namespace RenravioInterfaces;

/// <summary>
/// One router output of an audio zone: its id and the DSP output it drives.
/// </summary>
public interface IAudioRouter
{
    string Id { get; }
    int Output { get; }
}
