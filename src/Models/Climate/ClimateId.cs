/*
 * Gives climate keys their own value type around one string, which the constructor passes with the
 * type name to StronglyTypedIdHelpers.ValidateGuid. Implicit conversions move it to and from
 * strings, and equality and hashing use only the stored text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Climate;

public readonly struct ClimateId : IEquatable<ClimateId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public ClimateId(string value)
    {
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(ClimateId));
        _value = value;
    }

    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);

    public static implicit operator string(ClimateId id) => id.Value;
    /// <summary>
    /// Any string assigned where a ClimateId is expected goes through the constructor, so
    /// ValidateGuid runs on each implicit conversion.
    /// </summary>
    public static implicit operator ClimateId(string value) => new ClimateId(value);

    public override string ToString()
        => $@"ClimateId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(ClimateId left, ClimateId right) => !(left == right);
    public static bool operator ==(ClimateId left, ClimateId right) => left.Equals(right);
    /// <summary>
    /// A default instance holds null, and the default comparer hashes null to 0, so such an
    /// instance can still serve as a dictionary key.
    /// </summary>
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    public override bool Equals(object? obj) => obj is ClimateId && Equals((ClimateId)obj);
    public bool Equals(ClimateId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
