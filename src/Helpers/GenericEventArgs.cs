namespace Renravio.Core.Sub.Helpers;

/// <summary>
/// Carries a single join change; which value field applies depends on MsgType.
/// </summary>
public class GenericEventArgs : EventArgs
{
	/// <summary>
	/// The empty constructor leaves every number at zero and SValue at null.
	/// </summary>
	public GenericEventArgs()
	{
	}
	/// <summary>
	/// Constructs an instance of GenericEventArgs
	/// </summary>
	public GenericEventArgs(ushort msgType, ushort index, string sValue, ushort aValue, ushort dValue)
	{
		MsgType = msgType;
		Index = index;
		SValue = sValue;
		AValue = aValue;
		DValue = dValue;
	}

	/// <summary>
	/// Value for an analog change
	/// </summary>
	public ushort AValue { get; set; }

	/// <summary>
	/// Value for a discrete change
	/// </summary>
	public ushort DValue { get; set; }

	/// <summary>
	/// Join number of the changed signal, read together with MsgType.
	/// </summary>
	public ushort Index { get; set; }

	/// <summary>
	/// Message type; 0 is analog, 1 is discrete, 2 is serial
	/// </summary>
	public ushort MsgType { get; set; }

	/// <summary>
	/// Holds the value of the serial join that was changed
	/// </summary>
	public string? SValue { get; set; }
}
