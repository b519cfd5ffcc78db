/*
 * Wraps a string as a distinct read-only key type for airflow systems and hands the text to the
 * shared ValidateGuid helper when the struct is built. Comparisons, hashing and the implicit
 * string conversions all work on that one stored string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Devices;

public readonly struct AirflowSystemId : IEquatable<AirflowSystemId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public AirflowSystemId(string value)
    {
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(AirflowSystemId));
        _value = value;
    }

    /// <summary>
    /// Recomputed on every read rather than stored, and a default instance, whose value is null,
    /// passes null to the helper.
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);

    public static implicit operator string(AirflowSystemId id) => id.Value;
    public static implicit operator AirflowSystemId(string value) => new AirflowSystemId(value);

    public override string ToString()
        => $@"AirflowSystemId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(AirflowSystemId left, AirflowSystemId right) => !(left == right);
    public static bool operator ==(AirflowSystemId left, AirflowSystemId right) => left.Equals(right);
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    public override bool Equals(object? obj) => obj is AirflowSystemId && Equals((AirflowSystemId)obj);
    /// <summary>
    /// Plain ordinal string equality, so the same text written in upper case and in lower case
    /// gives two unequal IDs.
    /// </summary>
    public bool Equals(AirflowSystemId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
