/*
 * Picture formats; a numeric cast from TitanItemEnum would pair the wrong members.
 */
namespace PelteMex.TitanConverter;

public enum TitanPictureEnum {
    Metafile,
    Bitmap,
    Packmap
}
