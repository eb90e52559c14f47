/*
 * Button flags; each single flag is a distinct power of two, so flags combine bitwise.
 */
namespace PelteMex.TitanConverter;

public enum TitanButtonFlag
{
    Empty,
    /// <summary>
    /// Has no explicit value, so it follows Empty (0) and becomes 1.
    /// </summary>
    Unselectable,
    Sterile = 2,
    Hidden = 4,
    Disabled = 8,
    Anchored = 16,
    Sprite = 32,
    Target = 64,
    Clone = 128,
    SpriteSnapback = 256,
    SpriteCloner = 512,
    TargetCenter = 1024,
    /// <summary>
    /// Unselectable, Hidden and Disabled together: 1 + 4 + 8 = 13.
    /// </summary>
    Inactive = 13,
    /// <summary>
    /// Every bit from Sprite through TargetCenter: 32+64+128+256+512+1024 = 2016.
    /// </summary>
    SpriteRelated = 2016
}
