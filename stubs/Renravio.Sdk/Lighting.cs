// Stand-in for the controller SDK's lighting and shade enums (RenravioInterfaces).
namespace RenravioInterfaces;

/// <summary>What a lighting/shade processor load drives.</summary>
public enum LoadType
{
    Lighting,
    Shading
}

/// <summary>The kind of area preset recall sent to the lighting/shade processor.</summary>
public enum PresetType
{
    Standard,
    Raise,
    Shades
}
