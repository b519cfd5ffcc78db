namespace Renravio.Core.Sub.Models.Presets;

using System;
using System.Collections.Generic;
using System.Diagnostics;


/// <summary>
/// Represents a strongly typed identifier for a light preset, encapsulating a valid string as its underlying value. 
/// This ensures type safety and validation by enforcing that the identifier is a non-null, non-empty string.
/// </summary>
public readonly struct LightPresetId : IEquatable<LightPresetId>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    /// <summary>
    /// Gets the validated Light Preset ID value.
    /// </summary>
    public string Value => _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="LightPresetId"/> struct with the specified Light Preset ID value.
    /// </summary>
    /// <param name="value">The Light Preset ID value to validate. It must not be empty.</param>
    /// <exception cref="ArgumentException">Thrown when the <paramref name="value"/> is empty.</exception>
    public LightPresetId(string value)
    {
        // Light preset IDs need only be non-null and non-empty; any text, including whitespace, is
        // accepted.
        StronglyTypedIdHelpers.ValidateString(value, nameof(LightPresetId));
        _value = value;
    }


    /// <summary>
    /// Gets a value indicating whether the LightPresetId is valid, meaning it is not null or empty.
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidString(Value);


    /// <summary>
    /// Represents the string representation of the Light Preset ID.
    /// </summary>
    public static implicit operator string(LightPresetId id) => id.Value;

    /// <summary>
    /// Represents the validated Light Preset ID value from a string.
    /// </summary>
    public static implicit operator LightPresetId(string value) => new LightPresetId(value);

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("LightPresetId");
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

    public static bool operator !=(LightPresetId left, LightPresetId right)
    {
        return !(left == right);
    }

    public static bool operator ==(LightPresetId left, LightPresetId right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Comparison is ordinal and case-sensitive, so differently cased IDs are different presets.
    /// </summary>
    public override int GetHashCode()
    {
        return EqualityComparer<string>.Default.GetHashCode(_value);
    }

    public override bool Equals(object? obj)
    {
        return obj is LightPresetId id && Equals(id);
    }

    public bool Equals(LightPresetId other)
    {
        return EqualityComparer<string>.Default.Equals(_value, other._value);
    }
}
