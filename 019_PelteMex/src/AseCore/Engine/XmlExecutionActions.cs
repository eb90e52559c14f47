/*
 * Options for script XML actions: where a sort places nodes with no result, or deletes them; how a
 * node is inserted; and what a delete removes.
 */
namespace PelteMex.AseCore.Engine
{
    public enum XmlSortNoResultBehavior { PlaceAtBeginning, PlaceAtEnd, Delete }
    
    public enum XmlNodeInsertMethod { InsertBefore, InsertAfter, AppendChild, PrependChild, ReplaceNode }
    public enum XmlNodeDeleteMethod { DeleteNode, DeleteChildren, DeleteAttributes, DeleteChildrenAndAttributes }
}
