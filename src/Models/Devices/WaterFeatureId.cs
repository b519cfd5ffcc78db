/*
 * Water feature IDs are a read-only struct over one string. The constructor runs the shared
 * ValidateGuid helper, and IsValid calls IsValidGuid again each time it is read. Implicit
 * conversions let strings and IDs stand in for each other, and equality looks only at the string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Devices;

public readonly struct WaterFeatureId : IEquatable<WaterFeatureId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public WaterFeatureId(string value)
    {
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(WaterFeatureId));
        _value = value;
    }

    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);

    public static implicit operator string(WaterFeatureId id) => id.Value;
    /// <summary>
    /// Every implicit conversion from a string builds through the constructor, so literals and
    /// variables are checked alike.
    /// </summary>
    public static implicit operator WaterFeatureId(string value) => new WaterFeatureId(value);

    public override string ToString()
        => $@"WaterFeatureId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(WaterFeatureId left, WaterFeatureId right) => !(left == right);
    public static bool operator ==(WaterFeatureId left, WaterFeatureId right) => left.Equals(right);
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    /// <summary>
    /// Null, or an ID struct of another kind, yields false even when the text is equal.
    /// </summary>
    public override bool Equals(object? obj) => obj is WaterFeatureId && Equals((WaterFeatureId)obj);
    public bool Equals(WaterFeatureId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
