/*
 * Light load keys are kept in a distinct read-only struct over one string, which is run through
 * ValidateString when constructed. Implicit operators let it replace strings in both directions,
 * and all equality members defer to the default string comparer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Renravio.Core.Sub.Models.Lights;

public readonly struct LightLoadId : IEquatable<LightLoadId>
{
    #region id boilerplate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    public string Value => _value;

    public LightLoadId(string value)
    {
        StronglyTypedIdHelpers.ValidateString(value, nameof(LightLoadId));
        _value = value;
    }

    public bool IsValid => StronglyTypedIdHelpers.IsValidString(Value);

    public static implicit operator string(LightLoadId id) => id.Value;
    public static implicit operator LightLoadId(string value) => new LightLoadId(value);

    /// <summary>
    /// Literal braces come from doubling, e.g. LightLoadId { Value = &lt;text&gt;, IsValid = True
    /// or False }.
    /// </summary>
    public override string ToString()
        => $@"LightLoadId {{ {nameof(Value)} = {Value}, {nameof(IsValid)} = {IsValid} }}";

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(@"Value = ");
        builder.Append(Value);
        builder.Append(@", ");
        builder.Append(@"IsValid = ");
        builder.Append(IsValid);
        return true;
    }
    public static bool operator !=(LightLoadId left, LightLoadId right) => !(left == right);
    public static bool operator ==(LightLoadId left, LightLoadId right) => left.Equals(right);
    public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(_value);
    /// <summary>
    /// A LightId with identical text is not equal, because the type test fails first.
    /// </summary>
    public override bool Equals(object? obj) => obj is LightLoadId && Equals((LightLoadId)obj);
    public bool Equals(LightLoadId other) => EqualityComparer<string>.Default.Equals(_value, other._value);
    #endregion
}
