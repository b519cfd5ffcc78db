/*
 * Group keys wrap one string in a read-only struct. Unlike the GUID-helper ID types, construction
 * and IsValid go through ValidateString and IsValidString instead. Implicit conversions tie it to
 * plain strings, and equality and hashing use the stored text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Groups;

public readonly struct GroupId : IEquatable<GroupId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public GroupId(string value)
    {
        StronglyTypedIdHelpers.ValidateString(value, nameof(GroupId));
        _value = value;
    }

    public bool IsValid => StronglyTypedIdHelpers.IsValidString(Value);

    public static implicit operator string(GroupId id) => id.Value;
    /// <summary>
    /// Converting a string to a GroupId always builds through the constructor, so ValidateString
    /// runs for each conversion.
    /// </summary>
    public static implicit operator GroupId(string value) => new GroupId(value);

    public override string ToString()
        => $@"GroupId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(GroupId left, GroupId right) => !(left == right);
    public static bool operator ==(GroupId left, GroupId right) => left.Equals(right);
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    public override bool Equals(object? obj) => obj is GroupId && Equals((GroupId)obj);
    /// <summary>
    /// Ordinal comparison, so texts that differ only by case count as different groups.
    /// </summary>
    public bool Equals(GroupId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
