/*
 * Three media kinds, sound, movie and text, with fixed values 0 to 2.
 */
namespace PelteMex.TitanConverter;

public enum AtlasMediaEnum
{
    Sound = 0,
    Movie = 1,
    Text = 2,
}
