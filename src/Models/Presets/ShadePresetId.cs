/*
 * Shade preset keys wrap one string in a read-only struct. It uses ValidateString and
 * IsValidString rather than the GUID helpers, both when constructed and when IsValid is read.
 * Conversions to and from string are implicit, and equality and hashing rely only on the stored
 * string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Presets;

public readonly struct ShadePresetId : IEquatable<ShadePresetId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public ShadePresetId(string value)
    {
        StronglyTypedIdHelpers.ValidateString(value, nameof(ShadePresetId));
        _value = value;
    }

    public bool IsValid => StronglyTypedIdHelpers.IsValidString(Value);

    public static implicit operator string(ShadePresetId id) => id.Value;
    /// <summary>
    /// Each implicit conversion from a string goes through the constructor and therefore through
    /// ValidateString.
    /// </summary>
    public static implicit operator ShadePresetId(string value) => new ShadePresetId(value);

    public override string ToString()
        => $@"ShadePresetId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(ShadePresetId left, ShadePresetId right) => !(left == right);
    public static bool operator ==(ShadePresetId left, ShadePresetId right) => left.Equals(right);
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    public override bool Equals(object? obj) => obj is ShadePresetId && Equals((ShadePresetId)obj);
    /// <summary>
    /// Case-sensitive ordinal comparison, so texts that differ only in letter case are distinct
    /// presets.
    /// </summary>
    public bool Equals(ShadePresetId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
