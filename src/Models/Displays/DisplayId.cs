/*
 * Display keys are held in a dedicated read-only struct wrapping one string, which the constructor
 * submits to ValidateGuid along with the type's name. Equality, hashing and the implicit string
 * conversions all operate on that string alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Displays;

public readonly struct DisplayId : IEquatable<DisplayId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public DisplayId(string value)
    {
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(DisplayId));
        _value = value;
    }

    /// <summary>
    /// Evaluated afresh on each access, and for default(DisplayId) the helper receives null.
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);

    public static implicit operator string(DisplayId id) => id.Value;
    public static implicit operator DisplayId(string value) => new DisplayId(value);

    public override string ToString()
        => $@"DisplayId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(DisplayId left, DisplayId right) => !(left == right);
    public static bool operator ==(DisplayId left, DisplayId right) => left.Equals(right);
    /// <summary>
    /// Two default instances are equal and both hash to 0, because the default comparer treats null
    /// that way.
    /// </summary>
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    public override bool Equals(object? obj) => obj is DisplayId && Equals((DisplayId)obj);
    public bool Equals(DisplayId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
