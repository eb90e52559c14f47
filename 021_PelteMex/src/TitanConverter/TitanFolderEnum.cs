/*
 * Names six folder kinds, numbered 0 to 5 by declaration order.
 */
namespace PelteMex.TitanConverter;

public enum TitanFolderEnum {
    Dictionaries,
    Externals,
    MessageFiles,
    SymbolFolder,
    MySymbols,
    MyBoards
}
