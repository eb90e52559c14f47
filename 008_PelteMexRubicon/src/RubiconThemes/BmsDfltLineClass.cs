/*
 * Registers one line look for the default theme under System sub-class id (0, 0); the line
 * sub-class supplies only its name and leaves drawing to ThemedLine.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class BmsDfltLineClass : ThemeLineClass
    {

        public BmsDfltLineClass(Theme theme) :
            base(theme, null)
        {
            AddSubClass(new DfltLine(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));            
        }

        class DfltLine : ThemedLine
        {
            
            public DfltLine(ThemeClass themeClass, ThemeSubClassId id) :
                base(themeClass, "Line", id)
            {                
            }
       }
    }
}
