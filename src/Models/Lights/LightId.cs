/*
 * Light keys get their own read-only struct around one string, which is checked at construction by
 * ValidateString rather than the GUID helper. It converts implicitly to and from string, and it
 * compares, hashes and prints from that stored text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Lights;

public readonly struct LightId : IEquatable<LightId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public LightId(string value)
    {
        StronglyTypedIdHelpers.ValidateString(value, nameof(LightId));
        _value = value;
    }

    /// <summary>
    /// Calls IsValidString again on every read, and a default instance passes null.
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidString(Value);

    public static implicit operator string(LightId id) => id.Value;
    public static implicit operator LightId(string value) => new LightId(value);

    public override string ToString()
        => $@"LightId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(LightId left, LightId right) => !(left == right);
    public static bool operator ==(LightId left, LightId right) => left.Equals(right);
    /// <summary>
    /// The default comparer hashes null as 0, so default instances hash alike and compare equal.
    /// </summary>
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    public override bool Equals(object? obj) => obj is LightId && Equals((LightId)obj);
    public bool Equals(LightId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
