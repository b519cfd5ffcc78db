/*
 * Entry systems are keyed by this read-only struct holding a single string, which is passed to the
 * shared ValidateGuid helper at construction. Implicit conversions in both directions let it stand
 * in for a string at call sites, and equality compares the strings directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Devices;

public readonly struct EntrySystemId : IEquatable<EntrySystemId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public EntrySystemId(string value)
    {
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(EntrySystemId));
        _value = value;
    }

    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);

    /// <summary>
    /// A default instance converts to null, not to an empty string.
    /// </summary>
    public static implicit operator string(EntrySystemId id) => id.Value;
    public static implicit operator EntrySystemId(string value) => new EntrySystemId(value);

    public override string ToString()
        => $@"EntrySystemId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    /// <summary>
    /// Defined through ==, which calls Equals, so the operators and the Equals method always agree.
    /// </summary>
    public static bool operator !=(EntrySystemId left, EntrySystemId right) => !(left == right);
    public static bool operator ==(EntrySystemId left, EntrySystemId right) => left.Equals(right);
    /// <summary>
    /// The hash stays consistent with Equals because both use the default string comparer.
    /// </summary>
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    public override bool Equals(object? obj) => obj is EntrySystemId && Equals((EntrySystemId)obj);
    public bool Equals(EntrySystemId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
