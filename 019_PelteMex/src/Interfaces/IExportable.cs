//====================================================================================
//====================================================================================
using System.Xml;
using System.Xml.XPath;
//====================================================================================
using Common.Base;
//====================================================================================
using PelteMex.AseActionCommon;
//====================================================================================

namespace PelteMex.Interfaces
{
    /*******************************************************************************
    * interface IExportable
    *******************************************************************************/
    public interface IExportable
    {
        /// <summary>
        /// Reads the implementer's state from XML; the parameter accepts any IXPathNavigable, such
        /// as an XmlNode or an XPathDocument, so both DOM and read-only XPath sources work.
        /// </summary>
        void Load(IXPathNavigable node);
        /// <summary>
        /// Writes the implementer's state through a writer the caller supplies and positions, so
        /// output lands wherever that writer currently is.
        /// </summary>
        void Save(XmlWriter xmlWriter);
    }
}
