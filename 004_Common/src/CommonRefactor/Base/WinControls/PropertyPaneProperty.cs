/*
 * Holds a property's name and an integer type code, both set by the constructor.
 */
namespace CommonRefactor.Base.WinControls
{
    public class PropertyPaneProperty
    {
        public int Type;
        public string Name;

        public PropertyPaneProperty(string name, int type)
        {
            Name = name;
            Type = type;
        }
    }
}
