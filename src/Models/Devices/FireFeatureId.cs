/*
 * Fire features get their own identifier struct around one string, which goes to the shared
 * ValidateGuid helper when built and is compared purely by that string. Implicit operators convert
 * it to and from string, so methods that take a string accept it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Devices;

public readonly struct FireFeatureId : IEquatable<FireFeatureId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public FireFeatureId(string value)
    {
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(FireFeatureId));
        _value = value;
    }

    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);

    public static implicit operator string(FireFeatureId id) => id.Value;
    public static implicit operator FireFeatureId(string value) => new FireFeatureId(value);

    public override string ToString()
        => $@"FireFeatureId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    /// <summary>
    /// Writes the same Value and IsValid pair that ToString puts between braces, then returns true
    /// after appending.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(FireFeatureId left, FireFeatureId right) => !(left == right);
    public static bool operator ==(FireFeatureId left, FireFeatureId right) => left.Equals(right);
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    public override bool Equals(object? obj) => obj is FireFeatureId && Equals((FireFeatureId)obj);
    /// <summary>
    /// Case-sensitive, so two texts that differ only in letter case give unequal IDs and usually
    /// different hashes.
    /// </summary>
    public bool Equals(FireFeatureId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
