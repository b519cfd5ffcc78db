namespace Renravio.Core.Sub.SignalR.Microphone;

/// <summary>The value a microphone call reads back, as one item of its response.</summary>
public class ReadBackValue<T>
{
    public ReadBackValue(T value) => Value = value;

    public T Value { get; }
}
