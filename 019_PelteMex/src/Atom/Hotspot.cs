/*
 * Defines an invisible clickable area as a Button with an empty rectangle, transparent fill and
 * border and zero border width, and a fixed set of editing capabilities. It lists only the
 * Disabled, Name, Events and AudioCue properties. Save wraps the button data in a versioned
 * Hotspot element, and Load reads it back from the nested button elements.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using AtlasCore.Base.RubiconRefactorInterfaces;

using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;
using PelteMex.Themes;

namespace PelteMex.Atom
{
    public class Hotspot : Button
    {
        #region Constants

        public static int INTERLEAVE_LINE_WIDTH = 1;
        public static Color INTERLEAVE_COLOR1 = Color.White;
        public static Color INTERLEAVE_COLOR2 = Color.Black;
        public static string XmlNode_Object = "Hotspot";
        private readonly string _currentVersion = "1.0";

        #endregion

        #region IRubiconAtomObject Members

        public override string XmlNode_ObjectProp
        {
            get
            {
                return XmlNode_Object;
            }
        }

        public override string FriendlyObjectName
        {
            get
            {
                return "Hot Spot";
            }
        }

        public override System.Collections.Generic.IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
            yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
        }
        #endregion

        #region constructors

        public Hotspot(MainWindow mainWindow)
            : base(mainWindow, new Rectangle(), ShapeType.Rectangle, Color.Transparent, Color.Transparent, 0)
        {
            // Replaces the capabilities set by the base constructor with a fixed set, so both
            // constructors end with the same capabilities.
            this.Capabilities = Capability.Selectable | Capability.Editable | Capability.Modifiable | Capability.Movable | Capability.Saveable | Capability.Sizable;
        }

        public Hotspot(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
            : base(mainWindow, node, bDisplay)
        {
            this.Capabilities = Capability.Selectable | Capability.Editable | Capability.Modifiable | Capability.Movable | Capability.Saveable | Capability.Sizable;
        }

        /// <summary>
        /// Only child elements named button, matched without case, are read, each through the base
        /// Load, so a later one overrides an earlier one. The method returns true even when no such
        /// child is found.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            string version = node.GetAttribute("version", string.Empty);

            XPathNodeIterator iterator = node.SelectChildren(XPathNodeType.Element);
            while (iterator.MoveNext())
            {
                if (string.Equals(iterator.Current.Name, "button", StringComparison.OrdinalIgnoreCase))
                {
                    base.Load(iterator.Current, bDisplay);
                }
            }
            return true;
        }

        public override void Save(XmlWriter outputWriter)
        {
            // The button data written by base.Save is nested inside this element, which is where
            // Load looks for it.
            outputWriter.WriteStartElement(XmlNode_Object);
            outputWriter.WriteAttributeString("version", _currentVersion);
            base.Save(outputWriter);
            outputWriter.WriteEndElement();
        }

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            // A source that is not a Hotspot is ignored, and even the base class data is not
            // copied.
            if (!(sourceAtom is Hotspot))
            {
                return;
            }
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
        }

        #endregion
    }
}
