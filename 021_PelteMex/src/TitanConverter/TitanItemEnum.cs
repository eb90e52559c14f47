/*
 * Item kinds; Bitmap is 0 here, but 1 in TitanPictureEnum.
 */
namespace PelteMex.TitanConverter;

public enum TitanItemEnum
{
    Bitmap,
    Text,
    Line,
    Metafile
}
