/*
 * Defines a Button subclass that ThorSearchBox creates twice per search box, as its result
 * template and its folder template, and writes inside its own XML under the resultTemplate and
 * folderTemplate elements. The constructor narrows what the button may do, and the property list
 * offers the property editor only appearance, layout and scrolling entries.
 */
namespace PelteMex.Atom
{
    /// <summary>
    ///Special instance of Button used as a template
    /// </summary>

    public class ResultButton : Button
    {

        #region Constructors

        /// <summary>
        /// Capabilities are removed after the base Button constructor has run, so whatever the base
        /// grants is then narrowed.
        /// </summary>
        public ResultButton(MainWindow mainWindow) : base(mainWindow)
        {
            // ThorSearchBox grants Movable back only while its own layout pass runs and removes it
            // again afterwards, so outside that pass these templates lack Movable.
            RemoveCapabilities(Capability.Movable | Capability.Saveable | Capability.EditInPlace);
        }

        #endregion /Constructors

        #region Atom-related virtual member functions

       
        /// <summary>
        /// Yielded lazily in this fixed order. Unlike ThorSearchBox's list, it has no name,
        /// visibility, lock or grid entries. The scroll and host-override entries are offered to
        /// every user, not only to power users.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
            yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
            yield return new AtomPropertyDef("TextBackgroundColor", AtomPropertyType.FontBackgroundColor);
            yield return new AtomPropertyDef("HorzJust", AtomPropertyType.HorizontalJust);
            yield return new AtomPropertyDef("VertJust", AtomPropertyType.VerticalJust);
            yield return new AtomPropertyDef("SymbolLayout", AtomPropertyType.SymLayout);
            yield return new AtomPropertyDef("Shape", AtomPropertyType.Shape);
            yield return new AtomPropertyDef("BkgImage", AtomPropertyType.BkgImage);
            yield return new AtomPropertyDef("BkgImagePressed", AtomPropertyType.BkgImagePressed);
            yield return new AtomPropertyDef("BkgImageHot", AtomPropertyType.BkgImageHot);
            yield return new AtomPropertyDef("BkgImageWrap", AtomPropertyType.BkgImageWrap);
            yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
            yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
            yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
            yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
            yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
            yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef(XmlNode_ClientMargin, AtomPropertyType.ClientMargin);
            yield return new AtomPropertyDef("PropertyLineLeading", AtomPropertyType.LineLeading);
            yield return new AtomPropertyDef("HostOverrideSwipeStyle", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("HostOverrideScrollVisibility", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("HostOverrideScrollSize", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("Scrollable", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("SwipeStyle", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("ScrollVisibility", AtomPropertyType.Generic);
        }

        #endregion /Atom-related virtual member functions
    }
}
