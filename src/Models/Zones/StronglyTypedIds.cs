namespace Renravio.Core.Sub.Models.Zones;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Represents a strongly typed identifier with a validated Mixer ID value.
/// </summary>
public readonly struct MixerId : IEquatable<MixerId>
{
    /// <summary>
    /// Hides the backing field in the debugger so only Value is shown.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    /// <summary>
    /// Gets the validated Mixer ID value.
    /// </summary>
    public string Value => _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="MixerId"/> struct with the specified Mixer ID value.
    /// </summary>
    /// <param name="value">The Mixer ID value to validate. It must not be empty.</param>
    /// <exception cref="ArgumentException">Thrown when the <paramref name="value"/> is empty.</exception>
    public MixerId(string value)
    {
        // Validation runs before assignment, so a constructed MixerId always holds a
        // GUID-parsable, non-whitespace string.
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(MixerId));
        _value = value;
    }

    /// <summary>
    /// Gets a value indicating whether the Mixer ID value is valid (not empty).
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);


    /// <summary>
    /// Represents the string representation of the Mixer ID.
    /// </summary>
    public static implicit operator string(MixerId id) => id.Value;

    /// <summary>
    /// Represents the validated Mixer ID value from a string.
    /// </summary>
    public static implicit operator MixerId(string value) => new MixerId(value);

    /// <summary>
    /// Output looks like "MixerId { Value = x, IsValid = True }". PrintMembers always returns true,
    /// so the trailing space is always added.
    /// </summary>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("MixerId");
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

    public static bool operator !=(MixerId left, MixerId right)
    {
        return !(left == right);
    }

    public static bool operator ==(MixerId left, MixerId right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Equality and hashing use only the raw string with ordinal comparison, so two spellings of
    /// the same GUID (upper and lower case, or braces) are not equal.
    /// </summary>
    public override int GetHashCode()
    {
        // For a default instance _value is null, and the default comparer hashes null to 0.
        return EqualityComparer<string>.Default.GetHashCode(_value);
    }

    public override bool Equals(object? obj)
    {
        return obj is MixerId id && Equals(id);
    }

    public bool Equals(MixerId other)
    {
        return EqualityComparer<string>.Default.Equals(_value, other._value);
    }
}
/// <summary>
/// Represents a strongly typed identifier for a room combine, encapsulating a valid GUID as its underlying value. 
/// This ensures type safety and validation by enforcing that the identifier is a non-null, non-empty GUID.
/// </summary>
public readonly struct RoomCombineId : IEquatable<RoomCombineId>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    /// <summary>
    /// Gets the validated GUID value of the RoomCombineId.
    /// </summary>
    public string Value => _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="RoomCombineId"/> struct with the specified RoomCombine ID value.
    /// </summary>
    /// <param name="value">The RoomCombine ID value to validate. It must not be empty.</param>
    /// <exception cref="ArgumentException">Thrown when the <paramref name="value"/> is empty.</exception>
    public RoomCombineId(string value)
    {
        // Validation runs before assignment, so only GUID-parsable values get through the
        // constructor.
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(RoomCombineId));
        _value = value;
    }


    /// <summary>
    /// Gets a value indicating whether the RoomCombine ID value is valid (not empty).
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);


    /// <summary>
    /// Represents the string representation of the RoomCombine ID.
    /// </summary>
    public static implicit operator string(RoomCombineId id) => id.Value;

    /// <summary>
    /// Represents the validated RoomCombine ID value from a string.
    /// </summary>
    public static implicit operator RoomCombineId(string value) => new RoomCombineId(value);

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("RoomCombineId");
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

    public static bool operator !=(RoomCombineId left, RoomCombineId right)
    {
        return !(left == right);
    }

    public static bool operator ==(RoomCombineId left, RoomCombineId right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Hashing and equality compare the exact string, so GUIDs that differ only by case or format
    /// are not equal.
    /// </summary>
    public override int GetHashCode()
    {
        return EqualityComparer<string>.Default.GetHashCode(_value);
    }

    public override bool Equals(object? obj)
    {
        return obj is RoomCombineId id && Equals(id);
    }

    public bool Equals(RoomCombineId other)
    {
        return EqualityComparer<string>.Default.Equals(_value, other._value);
    }
}

/// <summary>
/// Represents a strongly typed identifier for a zone, encapsulating a valid GUID as its underlying value. 
/// This ensures type safety and validation by enforcing that the identifier is a non-null, non-empty GUID.
/// </summary>
public readonly struct ZoneId : IEquatable<ZoneId>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _value;

    /// <summary>
    /// Gets the validated GUID value of the ZoneId.
    /// </summary>
    public string Value => _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="ZoneId"/> struct with the specified Zone ID value.
    /// </summary>
    /// <param name="value">The Zone ID value to validate. It must not be empty.</param>
    /// <exception cref="ArgumentException">Thrown when the <paramref name="value"/> is empty.</exception>
    public ZoneId(string value)
    {
        // Validation runs before assignment, so a constructed ZoneId always holds a GUID-parsable
        // string.
        StronglyTypedIdHelpers.ValidateGuid(value, nameof(ZoneId));
        _value = value;
    }



    /// <summary>
    /// Gets a value indicating whether the ZoneId is valid, meaning it is not empty or whitespace and can be successfully parsed into a valid GUID.
    /// </summary>
    public bool IsValid => StronglyTypedIdHelpers.IsValidGuid(Value);


    /// <summary>
    /// Represents the string representation of the Zone ID.
    /// </summary>
    public static implicit operator string(ZoneId id) => id.Value;

    /// <summary>
    /// Represents the validated Zone ID value from a string.
    /// </summary>
    public static implicit operator ZoneId(string value) => new ZoneId(value);

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("ZoneId");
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

    public static bool operator !=(ZoneId left, ZoneId right)
    {
        return !(left == right);
    }

    public static bool operator ==(ZoneId left, ZoneId right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Hashing and equality compare the exact string, so case or format variants of one GUID are
    /// different keys.
    /// </summary>
    public override int GetHashCode()
    {
        return EqualityComparer<string>.Default.GetHashCode(_value);
    }

    public override bool Equals(object? obj)
    {
        return obj is ZoneId id && Equals(id);
    }

    public bool Equals(ZoneId other)
    {
        return EqualityComparer<string>.Default.Equals(_value, other._value);
    }
}
