namespace Renravio.Core.Sub.Models.Sources;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Represents a strongly typed identifier for a source, encapsulating a valid GUID as its underlying value. 
/// This ensures type safety and validation by enforcing that the identifier is a non-null, non-empty string.
/// </summary>
public readonly struct SourceId : IEquatable<SourceId>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    /// <summary>
    /// Gets the string value of the Source ID.
    /// </summary>
    public string Value => _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceId"/> struct with the specified Source ID value.
    /// </summary>
    /// <param name="value">The Source ID value to validate. It must not be empty.</param>
    /// <exception cref="ArgumentException">Thrown when the <paramref name="value"/> is empty.</exception>
    public SourceId(string value)
    {
        // The value is assigned before the check because IsValid reads it; null or non-GUID
        // strings throw.
        _value = value;

        if (!IsValid)
            throw new ArgumentException($"Invalid Source ID: '{value}'. Must be a non-empty GUID.");
    }


    /// <summary>
    /// Represents the string representation of the Source ID.
    /// </summary>
    public static implicit operator string(SourceId id) => id.Value;

    /// <summary>
    /// Represents the validated Source ID value from a string.
    /// </summary>
    public static implicit operator SourceId(string value) => new SourceId(value);
       


    /// <summary>
    /// Same rule as StronglyTypedIdHelpers.IsValidGuid, written inline. It is false only for
    /// default(SourceId).
    /// </summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(Value) && Guid.TryParse(Value, out _);

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("SourceId");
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

    public static bool operator !=(SourceId left, SourceId right)
    {
        return !(left == right);
    }

    public static bool operator ==(SourceId left, SourceId right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Hashing and equality compare the exact string, so case or format variants of a GUID differ.
    /// </summary>
    public override int GetHashCode()
    {
        return EqualityComparer<string>.Default.GetHashCode(_value);
    }

    public override bool Equals(object? obj)
    {
        return obj is SourceId id && Equals(id);
    }

    public bool Equals(SourceId other)
    {
        return EqualityComparer<string>.Default.Equals(_value, other._value);
    }
}
