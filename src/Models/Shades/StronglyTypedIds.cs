namespace Renravio.Core.Sub.Models.Shades;

using System;
using System.Collections.Generic;
using System.Diagnostics;


/// <summary>
/// Represents a strongly typed identifier for a shade, encapsulating a valid string as its underlying value. 
/// This ensures type safety and validation by enforcing that the identifier is a non-null, non-empty string.
/// </summary>
public readonly struct ShadeId : IEquatable<ShadeId>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    /// <summary>
    /// Gets the validated Shade ID value.
    /// </summary>
    public string Value => _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="ShadeId"/> struct with the specified Shade ID value.
    /// </summary>
    /// <param name="value">The Shade ID value to validate. It must not be empty.</param>
    /// <exception cref="ArgumentException">Thrown when the <paramref name="value"/> is empty.</exception>
    public ShadeId(string value)
    {
        // Shade IDs only need to be non-null and non-empty. Any text, including whitespace, is
        // accepted, unlike the GUID-based IDs.
        StronglyTypedIdHelpers.ValidateString(value, nameof(ShadeId));
        _value = value;
    }


    /// <summary>
    /// Gets a value indicating whether the ShadeId is valid, meaning it is not null or empty.
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidString(Value);


    /// <summary>
    /// Represents the string representation of the Shade ID.
    /// </summary>
    public static implicit operator string(ShadeId id) => id.Value;

    /// <summary>
    /// Represents the validated Shade ID value from a string.
    /// </summary>
    public static implicit operator ShadeId(string value) => new ShadeId(value);

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("ShadeId");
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

    public static bool operator !=(ShadeId left, ShadeId right)
    {
        return !(left == right);
    }

    public static bool operator ==(ShadeId left, ShadeId right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Comparison is ordinal and case-sensitive, so "A" and "a" are different shades.
    /// </summary>
    public override int GetHashCode()
    {
        return EqualityComparer<string>.Default.GetHashCode(_value);
    }

    public override bool Equals(object? obj)
    {
        return obj is ShadeId id && Equals(id);
    }

    public bool Equals(ShadeId other)
    {
        return EqualityComparer<string>.Default.Equals(_value, other._value);
    }
}


/// <summary>
/// Represents a strongly typed identifier for a shade load, encapsulating a valid string as its underlying value. This ensures type safety and validation by enforcing that the identifier is a non-null, non-empty string.
/// </summary>
public readonly struct ShadeLoadId : IEquatable<ShadeLoadId>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    /// <summary>
    /// Gets the validated Shade Load ID value.
    /// </summary>
    public string Value => _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="ShadeLoadId"/> struct with the specified Shade Load ID value.
    /// </summary>
    /// <param name="value">The Shade Load ID value to validate. It must not be empty.</param>
    /// <exception cref="ArgumentException">Thrown when the <paramref name="value"/> is empty.</exception>
    public ShadeLoadId (string value)
    {
        // Only null or empty is rejected; whitespace-only strings pass.
        StronglyTypedIdHelpers.ValidateString(value, nameof(ShadeLoadId));
        _value = value;
    }


    /// <summary>
    /// Gets a value indicating whether the ShadeLoadId is valid, meaning it is not null or empty.
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidString(Value);


    /// <summary>
    /// Represents the string representation of the Shade Load ID.
    /// </summary>
    public static implicit operator string(ShadeLoadId id) => id.Value;

    /// <summary>
    /// Represents the validated Shade Load ID value from a string.
    /// </summary>
    public static implicit operator ShadeLoadId(string value) => new ShadeLoadId(value);

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("ShadeLoadId");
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

    public static bool operator !=(ShadeLoadId left, ShadeLoadId right)
    {
        return !(left == right);
    }

    public static bool operator ==(ShadeLoadId left, ShadeLoadId right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Comparison is ordinal and case-sensitive on the raw string.
    /// </summary>
    public override int GetHashCode()
    {
        return EqualityComparer<string>.Default.GetHashCode(_value);
    }

    public override bool Equals(object? obj)
    {
        return obj is ShadeLoadId id && Equals(id);
    }

    public bool Equals(ShadeLoadId other)
    {
        return EqualityComparer<string>.Default.Equals(_value, other._value);
    }
}
