namespace Renravio.Core.Sub.Models;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Represents a strongly typed identifier that holds a non-null, non-empty value.
/// This struct enforces type safety for different strongly typed ID classes.
/// </summary>
// A strongly typed class ID holding a non-null, non-empty value.
public readonly struct StronglyTypedGuidId<TSelf> : IStronglyTypedId, IEquatable<StronglyTypedGuidId<TSelf>> where TSelf : struct, IStronglyTypedId
{
    /// <summary>
    /// Hides the backing field in the debugger so only Value is shown.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    /// <summary>
    /// Represents the underlying Guid value of the strongly typed ID.
    /// </summary>
    public string Value => _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="StronglyTypedGuidId{TSelf}"/> struct with the specified value.
    /// </summary>
    /// <param name="value">The string representation of the ID. Must be a valid GUID.</param>
    /// <exception cref="ArgumentException">Thrown when the value is not a valid GUID.</exception>
    public StronglyTypedGuidId(string value)
    {
        // The value is assigned first because IsValid reads it. Moving the check above the
        // assignment would validate null.
        _value = value;

        // This check matches StronglyTypedIdHelpers.IsValidGuid, just inlined here.
        if (!IsValid)
            throw new ArgumentException($"Invalid {typeof(TSelf).Name}: '{value}'. Must be a non-empty GUID.");
    }

   
    /// <summary>
    /// Gets a value indicating whether the current value is a valid GUID.
    /// </summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(Value) && Guid.TryParse(Value, out _);
    

    /// <summary>
    /// Implicitly converts the ID to its string representation.
    /// </summary>
    public static implicit operator string(StronglyTypedGuidId<TSelf> id) => id.Value;
    

    /// <summary>
    /// The printed name omits TSelf, so every closed type prints the same "StronglyTypedGuidId {
    /// ... }" prefix.
    /// </summary>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("StronglyTypedGuidId");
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

    public static bool operator !=(StronglyTypedGuidId<TSelf> left, StronglyTypedGuidId<TSelf> right)
    {
        return !(left == right);
    }

    public static bool operator ==(StronglyTypedGuidId<TSelf> left, StronglyTypedGuidId<TSelf> right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Equality covers only the string. TSelf keeps different ID kinds apart at compile time, not
    /// at run time.
    /// </summary>
    public override int GetHashCode()
    {
        return EqualityComparer<string>.Default.GetHashCode(_value);
    }

    public override bool Equals(object? obj)
    {
        return obj is StronglyTypedGuidId<TSelf> guid && Equals(guid);
    }

    public bool Equals(StronglyTypedGuidId<TSelf> other)
    {
        return EqualityComparer<string>.Default.Equals(_value, other._value);
    }
}

/// <summary>
/// Shared checks. The GUID rules reject null, empty and whitespace. The string rules reject only
/// null and empty, so "   " passes.
/// </summary>
public static class StronglyTypedIdHelpers
{
    public static bool IsValidGuid(string? value)
    {
        return !string.IsNullOrWhiteSpace(value) && Guid.TryParse(value, out _);
    }

    /// <summary>
    /// The message embeds the rejected value as given; null shows as ''.
    /// </summary>
    public static void ValidateGuid(string? value, string typeName)
    {
        if (!StronglyTypedIdHelpers.IsValidGuid(value))
            throw new ArgumentException($"Invalid {typeName}: '{value}'. Must be a non-empty GUID.");
    }



    public static bool IsValidString(string? value)
    {
        return !string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// Whitespace-only strings are accepted here, unlike ValidateGuid.
    /// </summary>
    public static void ValidateString(string? value, string typeName)
    {
        if (string.IsNullOrEmpty(value))
            throw new ArgumentException($"Invalid {typeName}: '{value}'. Must be string not null or empty");
    }
}
