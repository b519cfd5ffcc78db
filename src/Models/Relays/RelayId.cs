namespace Renravio.Core.Sub.Models.Relays;

using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Represents a strongly typed identifier for a relay, encapsulating a valid GUID as its underlying value. 
/// This ensures type safety and validation by enforcing that the identifier is a non-null, non-empty GUID.
/// </summary>
public readonly struct RelayId : IEquatable<RelayId>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    /// <summary>
    /// Gets the validated GUID value of the RelayId.
    /// </summary>
    public string Value => _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="RelayId"/> struct with the specified Relay ID value.
    /// </summary>
    /// <param name="value">The Relay ID value to validate. It must not be empty.</param>
    /// <exception cref="ArgumentException">Thrown when the <paramref name="value"/> is empty.</exception>
    public RelayId(string value)
    {
        // Relay IDs must parse as GUIDs, so a null, blank or non-GUID value throws before
        // assignment.
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(RelayId));
        _value = value;
    }


    /// <summary>
    /// Gets a value indicating whether the Relay ID value is valid (not empty).
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);



    /// <summary>
    /// Represents the string representation of the Relay ID.
    /// </summary>
    public static implicit operator string(RelayId id) => id.Value;

    /// <summary>
    /// Represents the validated Relay ID value from a string.
    /// </summary>
    public static implicit operator RelayId(string value) => new RelayId(value);

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("RelayId");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Value = ");
        builder.Append(Value);
        builder.Append(", IsValid = ");
        builder.Append(IsValid.ToString());
        return true;
    }

    public static bool operator !=(RelayId left, RelayId right)
    {
        return !(left == right);
    }

    public static bool operator ==(RelayId left, RelayId right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Hashing and equality compare the exact string, so case or format variants of one GUID are
    /// unequal.
    /// </summary>
    public override int GetHashCode()
    {
        return EqualityComparer<string>.Default.GetHashCode(_value);
    }

    public override bool Equals(object? obj)
    {
        return obj is RelayId id && Equals(id);
    }

    public bool Equals(RelayId other)
    {
        return EqualityComparer<string>.Default.Equals(_value, other._value);
    }
}
