/*
 * Value types a script value can have, from text, numbers and booleans to lists, tables, media,
 * geometry, dates and XML nodes. Object is 0, the default.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AseValueType
    {
        Object,
        Text,
        Number,
        Boolean,
        List,
        Table,
        Symbol,
        Audio,
        Video,
        Font,
        Color,
        Size,
        Position,
        Rectangle,
        DateTime,
        DropList,
        XmlNode
    }
}
