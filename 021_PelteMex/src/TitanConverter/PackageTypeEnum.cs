/*
 * Internal package kinds with explicit values: boards, folder or unknown.
 */
namespace PelteMex.TitanConverter;

internal enum PackageTypeEnum
{
    Boards = 0,
    Folder = 1,
    Unknown = 2,
}
