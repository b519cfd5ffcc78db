/*
 * Wall keys wrap one string in a read-only struct, which is passed to the shared ValidateGuid
 * helper at construction and compared by ordinal string equality. Implicit operators make it
 * interchangeable with string at call sites.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Displays;

public readonly struct WallId : IEquatable<WallId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public WallId(string value)
    {
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(WallId));
        _value = value;
    }

    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);

    public static implicit operator string(WallId id) => id.Value;
    /// <summary>
    /// Assigning a string to a WallId calls the constructor, so ValidateGuid runs here too.
    /// </summary>
    public static implicit operator WallId(string value) => new WallId(value);

    public override string ToString()
        => $@"WallId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(WallId left, WallId right) => !(left == right);
    public static bool operator ==(WallId left, WallId right) => left.Equals(right);
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    /// <summary>
    /// A WallId and a DisplayId with the same text are not equal, because the type test fails
    /// first.
    /// </summary>
    public override bool Equals(object? obj) => obj is WallId && Equals((WallId)obj);
    public bool Equals(WallId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
