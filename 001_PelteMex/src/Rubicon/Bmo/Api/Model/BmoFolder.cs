/*
 * Immutable folder record that points to its parent by id and name, plus a response wrapping a
 * required array of folders.
 */
namespace PelteMex.Rubicon.Bmo.Api.Model;

public record class BmoFolder
{
    public int Id { get; init; }
    public string Name { get; init; }
    public int ParentFolderId { get; init; }
    public string ParentFolderName { get; init; }
    public bool Editable { get; init; }
}

public record BmoFoldersResponse
{
    public required BmoFolder[] Folders { get; set; }
}
