/*
 * Reads a page's name and size from the XML in the page record's first alternate stream, without
 * building the page. The static Load hands that stream to the private loaders, which read forward
 * to the first AtomOpen object node, then to the first Atom object node after it, and take its
 * name and bounding boxes. The first boundingBox sets the page bounds, and each later one widens
 * the content extent. Any failure on the way makes Load return null rather than a partly filled
 * object.
 */
using System;
using System.Drawing;
using DataManager;

namespace PelteMex.Atom
{
	/// <summary>
	/// Extract meta information from a page's stream.
	/// </summary>
	public class PageMetaInfo
	{
		#region Private member data
		
		/// <summary>
		/// Smallest width or height allowed for the page bounds; smaller values read from the
		/// stream are raised to it.
		/// </summary>
		private const int _minimumSize = 10;
		private ProjectSys.MpsPage _pageRec;
		#endregion

		public ProjectSys.ContentPropertyList Properties
		{
			get{return _pageRec?.Properties;}
		}
		
		public string Name { get; private set; }
		
		public Rectangle BoundingBox { get; private set; }
		
		public Rectangle ContentBoundingBox { get; private set; }
		
		public bool HasContent { get; private set; }

		
		#region Construction
		
		public PageMetaInfo(ProjectSys.MpsPage pageRec)
		{
			_pageRec = pageRec;
		}
		
		#endregion
		
		#region Load
		
		internal static PageMetaInfo Load(ProjectSys.MpsPage pageRec)
		{
			if (pageRec == null)
			    return null;
			
			DataManager.DataRecord.AltStream alt = pageRec.GetAltStream(0);
			if (alt == null)
			    return null;
			PageMetaInfo metaInfo = new PageMetaInfo(pageRec);

			// If alt.Load returns false, the new object is dropped and null is returned.
			if (!alt.Load((reader, tag) => metaInfo.Load(reader.BaseStream), null))
				return null;
			
		    return metaInfo;
		}

		private bool Load(System.IO.Stream stream)
		{
			try
			{
				if (stream == null)
				    return false;
				
				using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, new System.Xml.XmlReaderSettings()))
				{
					while (reader.Read())
					{
						// The loop body runs at most once. It consumes the first node and passes
						// the reader on, so an empty stream gives false. Any exception from
						// reading or parsing also ends in false.
						return Load(reader);
					}
					return false;
				}	
			}
			catch{}
			return false;
		}
		
		private bool Load(System.Xml.XmlReader reader)
		{
			while (reader.Read())
			{
				if (string.Equals(reader.Name, AtomOpen.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
				{
					if (!LoadAtomOpenMetaInfo(reader))
						return false;
					return true;
				}
			}
			return false;
		}
		
		private bool LoadAtomOpenMetaInfo(System.Xml.XmlReader reader)
		{
			while (reader.Read())
			{
				if (string.Equals(reader.Name, Atom.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
				{
					if (!LoadAtomMetaInfo(reader))
			    		return false;
					return true;
				}
			}	
			return false;
		}

		/// <summary>
		/// Reads on to the end of the document, not just this element's children, so every later
		/// boundingBox element counts as content.
		/// </summary>
		private bool LoadAtomMetaInfo(System.Xml.XmlReader reader)
		{
			Name = reader.GetAttribute("name", string.Empty);
			bool haveFirstBoundingBox = false;
			bool haveContent 		  = false;
			float contentRight		  = 0.0f;
			float contentBottom 	  = 0.0f;
			while (reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element &&
				    string.Equals(reader.Name, "boundingBox", StringComparison.OrdinalIgnoreCase))
				{
					float x = Core.TextConverter.Float(reader.GetAttribute("X", string.Empty), 10);
					float y = Core.TextConverter.Float(reader.GetAttribute("Y", string.Empty), 10);
					float w = Core.TextConverter.Float(reader.GetAttribute("Width", string.Empty), 50);
					float h = Core.TextConverter.Float(reader.GetAttribute("Height", string.Empty), 50);
					if (!haveFirstBoundingBox)
					{
						if (w < _minimumSize)
					    	w = _minimumSize;
						if (h < _minimumSize)
					        h = _minimumSize;
						// X and Y are rounded half away from zero: -3.4 becomes -3 and 2.6 becomes
						// 3. Width and height, already at least _minimumSize, are rounded half up,
						// so a width of 7 ends up as 10.
						BoundingBox = new Rectangle(
					    	(int)(x + (x < 0 ? -0.5f : 0.5f)),
					        (int)(y + (y < 0 ? -0.5f : 0.5f)),
					        (int)(w + 0.5f),
					        (int)(h + 0.5f));
						haveFirstBoundingBox = true;
					}
					else
					{
						// Subsequent bounding boxes
					    haveContent = true;
						// Only the far right and bottom edges are kept. Boxes (10,10,100,50) and
						// (200,300,150,40) give 350 and 340.
						if (x + w > contentRight)
							contentRight = x + w;
						if (y + h > contentBottom)
							contentBottom = y + h;
					}
				}
			}
			
			if (!haveFirstBoundingBox)
				return false;
			
			// Those edges become the width and height measured from the page's own X and Y, capped
			// at the page size. An 800 by 600 page with the boxes above gets a 350 by 340 content
			// box.
			if (haveContent && contentRight > 0 && contentBottom > 0)
			{
			    int cbbWidth = Math.Min((int)(contentRight + 0.5f), BoundingBox.Width);
				int cbbHeight = Math.Min((int)(contentBottom + 0.5f), BoundingBox.Height);
				ContentBoundingBox = new Rectangle(
				    BoundingBox.X,
				    BoundingBox.Y,
				    cbbWidth,
				    cbbHeight);
				HasContent = true;
			}
			else
			{
				// Doesn't look like this page has any defined content
			    ContentBoundingBox = new Rectangle(BoundingBox.X, BoundingBox.Y, BoundingBox.Width, BoundingBox.Height);
				HasContent = false;
			}
				
			return true;
		}
		#endregion
	}
}
