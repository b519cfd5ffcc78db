/*
 * Device keys get a separate struct around one string, so a DeviceId can't be passed where another
 * ID struct is expected, even when the text matches. The constructor sends the text and the type
 * name to ValidateGuid, and every other member reads the stored field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Devices;

public readonly struct DeviceId : IEquatable<DeviceId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public DeviceId(string value)
    {
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(DeviceId));
        _value = value;
    }

    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);

    public static implicit operator string(DeviceId id) => id.Value;
    public static implicit operator DeviceId(string value) => new DeviceId(value);

    /// <summary>
    /// The doubled braces are escapes, giving output such as DeviceId { Value = &lt;text&gt;,
    /// IsValid = True }, with IsValid printed as True or False.
    /// </summary>
    public override string ToString()
        => $@"DeviceId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(DeviceId left, DeviceId right) => !(left == right);
    public static bool operator ==(DeviceId left, DeviceId right) => left.Equals(right);
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    /// <summary>
    /// Returns false for null or for a boxed ID of another type, even when the text is identical.
    /// </summary>
    public override bool Equals(object? obj) => obj is DeviceId && Equals((DeviceId)obj);
    public bool Equals(DeviceId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
