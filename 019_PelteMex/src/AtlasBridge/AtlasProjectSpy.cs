using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using DataManager;
using Microsoft.Extensions.Logging.Abstractions;

using ProjectSys;

namespace AtlasBridge
{
	#region Public classes
	/// <summary>
	/// Containter for variable storage XML. Currently only supports reading, not writing.
	/// </summary>
	public class VariableInfo
	{
		/// <summary>
		/// The entire variable store XML
		/// </summary>
		public string Xml { get; set; }

		/// <summary>
		/// Constructor (e.g. instantiate)
		/// </summary>
		/// <param name="xml">The variable store's XML</param>
		public VariableInfo(string xml)
		{
			Xml = xml;
		}

		internal void ToXml(XmlWriter writer)
		{
			// Invalid XML is silently skipped, so a broken or null store yields no element at all.
			ProjectNode.WriteRawXmlString(writer, Xml);
		}
	}

	/// <summary>
	/// Container for a single internal media record. Includes data size, type, etc.
	/// </summary>
	public class MediaInfo
	{
		private readonly AtlasProjectSpy _myOwner;

		/// <summary>
		/// Full refname to the media item (e.g. IMAGE:Images\blah.png)
		/// </summary>
		public string Path { get; set; }
		/// <summary>
		/// What kind of media is it (e.g. Image? Sound? Symbol?)
		/// </summary>
		public MediaType Type { get; set; }
		/// <summary>
		/// What's the media's raw data's file extension? To decipher data in the MDR.
		/// </summary>
		public string FileExt { get; set; }
		/// <summary>
		/// How many bytes is the media?
		/// </summary>
		public int ByteLength { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="myOwner">Who creates this</param>
		/// <param name="path">The full refname of the media (e.g. IMAGE:Images\blah.png</param>
		/// <param name="type">What kind of media? e.g. IMAGE</param>
		/// <param name="fileExt">The media's raw binary data's file extention. (e.g. .png)</param>
		/// <param name="byteLength">Raw data's size in bytes.</param>
		public MediaInfo(AtlasProjectSpy myOwner, string path, MediaType type, string fileExt, int byteLength)
		{
			_myOwner = myOwner;
			Path = path;
			Type = type;
			FileExt = fileExt;
			ByteLength = byteLength;
		}

		internal void ToXml(XmlWriter writer, bool writeMediaData)
		{
			// Media elements contain path, type, fileextension, and bytelength
			writer.WriteStartElement("Media");
			// Placeholder attribute value; ItemID below is regenerated on every export.
			writer.WriteAttributeString("BinaryDBID", "NOT-SET");
			writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
			writer.WriteAttributeString("Path", Path);
			writer.WriteAttributeString("Type", Type.ToString());
			writer.WriteAttributeString("FileExt", FileExt);
			writer.WriteAttributeString("ByteLength", ByteLength.ToString());

			// Write media data if requested
			if (writeMediaData)
			{
				// Data is fetched from the owner at write time, so the owner's project must still
				// be open; otherwise only attributes are written.
				byte[] mediaData = _myOwner.GetMediaData(Path);
				if (mediaData != null)
				{
					writer.WriteBase64(mediaData, 0, mediaData.Length);
				}
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// A simple layer object (approximately one-to-one) mapped to DataRecords in an MPS.
	/// </summary>
	public class ProjectNode
	{
		public static ProjectIncludes AllIncludes = ProjectIncludes.Recurse | ProjectIncludes.PageXml | ProjectIncludes.Thumbnails | ProjectIncludes.MetaData | ProjectIncludes.Macros | ProjectIncludes.VariableStore | ProjectIncludes.MediaInfo | ProjectIncludes.MediaData;
		public static ProjectIncludes AllExceptBinaryData = ProjectIncludes.Recurse | ProjectIncludes.PageXml | ProjectIncludes.MetaData | ProjectIncludes.Macros | ProjectIncludes.VariableStore | ProjectIncludes.MediaInfo;
		/// <summary>
		/// Web player output leaves out thumbnails, media bytes and the variable store.
		/// </summary>
		public static ProjectIncludes ProjectForWebPlayer = ProjectIncludes.Recurse | ProjectIncludes.PageXml | ProjectIncludes.MetaData | ProjectIncludes.Macros | ProjectIncludes.MediaInfo;
		public static ProjectIncludes VariablesForWebPlayer = ProjectIncludes.Recurse | ProjectIncludes.VariableStore;

		/// <summary>
		/// This node's content type (e.g. ProjectNodeType.Page or Project)
		/// </summary>
		public ProjectNodeType NodeType { get; set; }
		/// <summary>
		/// This project or page's metadata
		/// </summary>
		public Hashtable MetaData { get; set; }
		/// <summary>
		/// This project or page's name (e.g. "My First Page")
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// This project or page's "refname" in the MPS database.
		/// </summary>
		/// <remarks>e.g. ~try_settings/$Demo_Pages/$Getting_Started_Pages/{1,1}/$1_Getting_Started_With_Your_SGD</remarks>
		public string FullPath { get; set; }

		/// <summary>
		/// This project or page's 4KB thumbnail/preview image.
		/// </summary>
		public byte[] Preview { get; set; }

		/// <summary>
		/// References the MPS file containing this node (if it's a page), 
		/// or the MPS file represented by this project.
		/// </summary>
		/// <remarks>
		/// Be careful, two things refer to project folders in folders. MPS files
		/// can no longer be sub-objects, but the MPS file data includes an area
		/// for sub-"sources" referring to MPS files 
		/// (see DM.cs.memProjectFileArea[DirIdxSource+i]).
		/// </remarks>
		public string DiskPath { get; set; }

		/// <summary>
		/// Primary XML data of the page. See NewXmlDOM.XmlDom.
		/// </summary>
		public string XmlData { get; set; }

		/// <summary>
		/// Theme GUID, if this is a project.
		/// </summary>
		public Guid ThemeGuid { get; set; }

		/// <summary>
		/// List of macros, if this is a project.
		/// </summary>
		public List<MpsMacro> Macros { get; set; }

		/// <summary>
		/// Variables store's XML, if this is a project.
		/// </summary>
		public VariableInfo VarInfo { get; set; }

		/// <summary>
		/// List of media info objects, if this is a project.
		/// </summary>
		public List<MediaInfo> Medias { get; set; }

		/// <summary>
		/// Child nodes.
		/// </summary>
		public List<ProjectNode> Children { get; set; }

		public List<PelteMex.Atom.ScriptEvent> ProjectEvents { get; set; }

		public ProjectNode(ProjectNodeType type, string name, string fullPath, 
			byte[] preview, string diskPath, string xmlData, List<MpsMacro> macros, 
			VariableInfo varinfo, Guid themeGuid, List<PelteMex.Atom.ScriptEvent> projectEvents)
		{
			Children = null;
			MetaData = new Hashtable();
			NodeType = type;
			Name = name;
			FullPath = fullPath;
			Preview = preview;
			DiskPath = diskPath;
			XmlData = xmlData;
			Macros = macros;
			VarInfo = varinfo;
			Medias = null;
			ThemeGuid = themeGuid;
			ProjectEvents = projectEvents;

		}

		public byte[] ToXml()
		{
			return ToXml(AllIncludes, Encoding.UTF8, false);
		}

		public byte[] ToXml(ProjectIncludes includeFlags, Encoding enc, bool minimizeWhitespace) 
		{
			// The stream is not disposed; ToArray copies what was written so the result does not
			// depend on it.
			MemoryStream stream = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings { Encoding = enc };
			if (!minimizeWhitespace)
			{
				settings.Indent = true;
				settings.NewLineOnAttributes = true;
			}
			XmlWriter writer = XmlWriter.Create(stream, settings);
			ToXml(writer, includeFlags);
			// Flush is needed before ToArray or buffered output would be missing; the writer is
			// not closed, so no final end-of-document step runs.
			writer.Flush();
			return stream.ToArray();
		}

		internal void ToXml(XmlWriter writer, ProjectIncludes includeFlags)
		{
			writer.WriteStartElement(NodeType.ToString());
			// Every element gets a fresh Guid, so two exports of the same project never produce
			// identical XML.
			writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());

			if (Name != null)
			{
				writer.WriteStartElement("Name");
				writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
				writer.WriteValue(Name);
				writer.WriteEndElement();
			}

			if (FullPath != null)
			{
				writer.WriteStartElement("FullPath");
				writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
				writer.WriteValue(FullPath);
				writer.WriteEndElement();
			}

			if (ThemeGuid != Guid.Empty)
			{
				writer.WriteStartElement("ThemeID");
				writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
				writer.WriteValue(ThemeGuid.ToString());
				writer.WriteEndElement();
			}

			if ((includeFlags & ProjectIncludes.MetaData) != 0)
			{
				writer.WriteStartElement("MetaData");
				writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
				foreach (DictionaryEntry item in MetaData)
				{
					writer.WriteStartElement("KeyValue");
					writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
					// Each metadata pair becomes one attribute whose name is the key, so keys must
					// be valid XML names; a null value throws here.
					writer.WriteAttributeString(item.Key.ToString(), item.Value.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			if ((includeFlags & ProjectIncludes.Thumbnails) != 0 && Preview != null)
			{
				writer.WriteStartElement("ThumbNail");
				writer.WriteBase64(Preview, 0, Preview.Length);
				writer.WriteEndElement();
			}

			if ((includeFlags & ProjectIncludes.PageXml) != 0 && XmlData != null)
			{
				WriteRawXmlString(writer, XmlData);
			}

			if ((includeFlags & ProjectIncludes.Macros) != 0 && Macros != null && Macros.Count > 0)
			{
				writer.WriteStartElement("Macros");
				writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
				foreach (MpsMacro mac in Macros)
				{
					mac.Save(writer);
				}
				writer.WriteEndElement();
			}

			// The events element is always written, even with no events and regardless of
			// includeFlags.
			writer.WriteStartElement("events");
			writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
			writer.WriteAttributeString("version", "1.0");
			if(ProjectEvents != null)
			{
				foreach(PelteMex.Atom.ScriptEvent evt in ProjectEvents)
				{
					writer.WriteStartElement("event");
					writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
					writer.WriteAttributeString("version", "1.0");
					writer.WriteAttributeString("name", evt.Name);
					writer.WriteAttributeString("description", evt.Description);
					// The helper returns null for values outside the enum, which makes the
					// attribute empty.
					writer.WriteAttributeString("eventType", GetStringEquiValentOfEnumFromString<PelteMex.Atom.ScriptEventType>((int)evt.Type));
					writer.WriteAttributeString("intrType", GetStringEquiValentOfEnumFromString<PelteMex.AseCore.Engine.AseInterruptType>((int)evt.GetExecInterruptType()));
					writer.WriteCData(evt.Script);
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();

			if ((includeFlags & ProjectIncludes.VariableStore) != 0 && VarInfo != null)
			{
				VarInfo.ToXml(writer);
			}

			if ((includeFlags & ProjectIncludes.MediaInfo) != 0 && Medias != null && Medias.Count > 0)
			{
				writer.WriteStartElement("Medias");
				writer.WriteAttributeString("ItemID", Guid.NewGuid().ToString());
				foreach (MediaInfo m in Medias)
				{
					if (m != null)
						m.ToXml(writer, ((includeFlags & ProjectIncludes.MediaData) != 0));
				}
				writer.WriteEndElement();
			}

			if ((includeFlags & ProjectIncludes.Recurse) != 0 && Children != null)
			{
				foreach (ProjectNode child in Children)
				{
					child.ToXml(writer, includeFlags);
				}
			}
			writer.WriteEndElement();
		}

		public static string GetStringEquiValentOfEnumFromString<T>(int enumVal) where T : struct
		{
			// Return null if the enum val matches nothing in the enum
			if (Enum.IsDefined(typeof(T), enumVal))
			{
				return Enum.ToObject(typeof(T), enumVal).ToString();
			}
			else
			{
				return null;
			}
		}

		internal static void WriteRawXmlString(XmlWriter writer, string xml)
		{
			// The text is reparsed so ItemIDs can be added before it is copied into the output.
			MemoryStream xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
			xmlStream.Flush();
			xmlStream.Position = 0;

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(xmlStream);
			}
			catch (Exception)
			{
				// if doc is invalid, just return.
				return;
			}

			// Every atom element needs an ItemID for data relationship tracking (mainly replication).
			// Give every var and varstore element a generated item id.
			XmlNodeList atomElements = doc.SelectNodes("//var");
			// Only var and varstore elements at any depth get ItemIDs; other elements are copied
			// unchanged.
			AddItemIdToExistingXmlNodes(doc, atomElements);

			atomElements = doc.SelectNodes("//varstore");
			AddItemIdToExistingXmlNodes(doc, atomElements);
			// end file updating code

			// write raw xml to node
			XPathNavigator nav = doc.CreateNavigator();
			writer.WriteNode(nav, false);
		}

		// This method sets a generated item id on each of the given nodes.  This is currently how
		// replication relationships are tracked in atom cloud.
		private static void AddItemIdToExistingXmlNodes(XmlDocument xmlDoc, XmlNodeList xmlNodes)
		{
			if (xmlNodes != null)
			{
				foreach (XmlNode node in xmlNodes)
				{
					XmlAttribute itemIdAttribute = xmlDoc.CreateAttribute("ItemID");
					itemIdAttribute.Value = Guid.NewGuid().ToString();
					if (node.Attributes != null)
					{
						// An element already carrying ItemID has its value replaced by Append, not
						// given a duplicate.
						node.Attributes.Append(itemIdAttribute);
					}
				}
			}
		}

		public void AddMetaData(string key, string value)
		{
			// Hashtable.Add throws on a duplicate key, so property lists with repeated keys abort
			// the build.
			MetaData.Add(key, value);
		}

		public void RemoveMetaData(string key)
		{
			MetaData.Remove(key);
		}

		public void ClearMetaData()
		{
			MetaData.Clear();
		}
	}

	/// <summary>
	/// The top-level reader class. "Open" a particular MPS file,
	/// and then call its only "content" method, GetContent, to get the entire thing at once
	/// (all medias, children, meta data, etc.)
	/// </summary>
	public class AtlasProjectSpy
	{
		private readonly MpsManager _projectMngr;
		private Guid _dvoxContentGuid;
		public AtlasProjectSpy()
		{
			_dvoxContentGuid = new Guid("C66546DB-0643-4444-9066-0F131A9DE3F2");
			_projectMngr = new MpsManager(NullLogger.Instance);
		}

		public bool OpenProject(string projFile, FileAccess fileAccess)
		{
			if (String.IsNullOrEmpty(projFile) || !File.Exists(projFile))
				return false;

			try
			{
				// Any exception while opening is reported only as false.
				_projectMngr.Open(projFile, fileAccess, false, null);
			}
			catch
			{
				return false;
			}

			return _projectMngr.IsOpen;
		}

		public void CloseProject()
		{
			if (!_projectMngr.IsOpen)
				return;

			_projectMngr.Close();
		}

		public ProjectNode GetContent()
		{
			if (!_projectMngr.IsOpen)
				return null;

			ProjectNode content = GetContent(_projectMngr.RootProject);
			// Media is gathered once for the whole file and attached only to the root node.
			if (content != null)
				content.Medias = GetAllMediaInfo();
			return content;
		}

		public byte[] GetMediaData(string mediaRefName)
		{
			if (!_projectMngr.IsOpen)
				return null;
			string file;
			MediaDataRecord record = _projectMngr.MediaManager.GetRecordByRefName(mediaRefName, out file);
			if (record == null)
				return null;

			// Get MDR info
			DataRecord.AltStream vfatStream = record.GetAltStream(0);
			if (vfatStream == null)
				return null;
			byte[] retVal = null;
			vfatStream.Load(delegate (BinaryReader reader, object tag) {
				// Reads the whole alt stream; an empty stream gives an empty array rather than
				// null.
				retVal = reader.ReadBytes((int)reader.BaseStream.Length);
				return true;
			}, null);

			return retVal;
		}

		private List<MediaInfo> GetAllMediaInfo()
		{
			if (!_projectMngr.IsOpen)
				return null;

			List<MediaInfo> result = new List<MediaInfo>();
			DataFolder folder = _projectMngr.GetRecord("Media") as DataFolder;
			if (folder != null)
			{
				// Assumes every entry under Media is a folder; a non-folder record throws
				// InvalidCastException here.
				foreach (DataFolder folder2 in folder.GetContents(false))
				{
					foreach (DataRecord record in folder2.GetContents(false))
					{
						String refname;
						if(folder2.Name.Equals("Videos"))
						{
							refname = "VIDEO:" + record.Name;
						}
						else if(folder2.Name.Equals("Sounds"))
						{
							refname = "SOUND:" + record.Name;
						}
						else if(folder2.Name.Equals("Recordings"))
						{
							refname = "REC:" + record.Name;
						}
						else if(folder2.Name.Equals("Images"))
						{
							refname = "IMAGE:" + record.Name;
						}
						else if (folder2.Name.Equals("Data"))
						{
							refname = "DATA:" + record.Name;
						}
						else
						{
							refname = "SYM:" + record.Name;
						}

						// A null MediaInfo may be added when lookup fails; ToXml skips null
						// entries.
						result.Add(GetMediaInfo(refname));
					}
				}
			}
			return result;
		}

		private ProjectNode GetContent(DataRecord record)
		{
			if (record == null)
				return null;
			if (!_projectMngr.IsOpen)
				return null;

			ProjectNodeType nodeType = ContentTypeFromRecord(record);
			// Only folders and pages are exported; any other record type and its subtree are
			// dropped.
			if (nodeType == ProjectNodeType.MaxContentType)
				return null;

			DataFolder container = record as DataFolder;
			// Pages are expected to be DataFolder as well; a non-folder record yields no node.
			if (container == null)
				return null;
			List<DataRecord> list = container.GetContents(false);
			ContentPropertyList propertyList = null;
			byte[] preview = null;
			string xmlData = null;
			List<PelteMex.Atom.ScriptEvent> projEvents = new List<PelteMex.Atom.ScriptEvent>();
			List<MpsMacro> macros = new List<MpsMacro>();
			VariableInfo varInfo = null;
			Guid themeGuid = Guid.Empty;
			foreach (DataRecord node in list)
			{
				switch (node.Name)
				{
					case "Macros":
						// Assumes the Macros record is a folder; anything else throws on this
						// cast.
						List<DataRecord> macroList = ((DataFolder)node).GetContents(false);
						macros.AddRange(macroList.OfType<MpsMacro>());
						break;

					case "Shared Variables":
						{
							DataRecord.AltStream vfatStream = node.GetAltStream(0);
							if (vfatStream == null)
								break;
							// Stays null if Load never invokes the delegate, giving a VariableInfo
							// that writes nothing.
							string xmlVars = null; // Null for empty variable store
							vfatStream.Load(
								delegate (BinaryReader reader, object tag) {
									xmlVars = ReadStream(reader.BaseStream); return true;
								}, null);
							varInfo = new VariableInfo(xmlVars);
						}
						break;

					case "":
						// Unnamed child records carry the gadget's XML only when the parent is a
						// gadget.
						if (record is MpsGadget)
						{
							DataRecord.AltStream vfatStream = node.GetAltStream(0);
							if (vfatStream != null)
							{
								vfatStream.Load(delegate (BinaryReader reader, object tag) { xmlData = ReadStream(reader.BaseStream); return true; }, null);
							}
						}
						break;

					default:
						// continue and break act the same here; other names are handled in the
						// child pass below.
						continue; // nothing to do
				}
			}

			if (nodeType == ProjectNodeType.Page)
			{
				// Page properties

				MpsPage page = record as MpsPage;
				if (page != null)
				{
					preview = page.LoadThumbnailRaw();
					propertyList = page.Properties;
					DataRecord.AltStream vfatStream = record.GetAltStream(0);
					if(vfatStream != null)
					{
						vfatStream.Load(delegate (BinaryReader reader, object tag) { xmlData = ReadStream(reader.BaseStream); return true; }, null);
					}
				}

			}
			else if (nodeType == ProjectNodeType.Project)
			{
				// Project Properties

				MpsProject project = record as MpsProject;
				if (project != null)
				{
					preview = project.LoadThumbnailRaw();
					propertyList = project.Properties;
					themeGuid = project.GetThemeGuid();
					foreach (PelteMex.Atom.ScriptEvent evt in project.Events)
					{
						projEvents.Add(evt);
					}
				}
			}

			ProjectNode result = new ProjectNode(
				nodeType, record.Name, record.GetFullPathName(), preview, 
				record.DataManager.FullPath, xmlData, macros, varInfo,
				themeGuid, projEvents);

			// Copy propertyList into metadata
			if (propertyList != null)
			{
				foreach (KeyValuePair<string, string> item in propertyList.PropertyList)
				{
					result.AddMetaData(item.Key, item.Value);
				}
			}

			// Build child list
			List<ProjectNode> children = null;
			foreach (DataRecord node in list)
			{
				// These two are already folded into this node, so they are not exported as
				// children.
				if (node.Name == "Macros" || node.Name == "Shared Variables")
					continue; // skip macros, they are already there, and Shared Variables
				ProjectNode child = GetContent(node);
				if (child != null)
				{
					if (children == null)
						children = new List<ProjectNode>();

					children.Add(child);
				}
			}
			// Left null rather than empty when there are no children, which ToXml treats as
			// nothing to recurse.
			result.Children = children;

			return result;
		}

		private MediaInfo GetMediaInfo(string mediaRefName)
		{
			int fileSize;
			int byteSize;
			string file;
			String ext;
			MediaDataRecord mediaRecord = _projectMngr.MediaManager.GetRecordByRefName(mediaRefName, out file);
			if (mediaRecord == null)
				return null;

			// Get MDR info
			mediaRecord.GetEmbeddedObjectInfo(out fileSize, out byteSize, out ext);

			// Add to list
			MediaType type;
			// Prefixes must match those built in GetAllMediaInfo; unknown prefixes fall back to
			// Symbol.
			if (mediaRefName.StartsWith("IMAGE:"))
			{
				type = MediaType.Image;
			}
			else if (mediaRefName.StartsWith("SOUND:"))
			{
				type = MediaType.Sound;
			}
			else if (mediaRefName.StartsWith("REC:"))
			{
				type = MediaType.Recording;
			}
			else if (mediaRefName.StartsWith("VIDEO:"))
			{
				type = MediaType.Video;
			}
			else if (mediaRefName.StartsWith("DATA:"))
			{
				type = MediaType.Data;
			}
			else
			{
				type = MediaType.Symbol;
			}
			return new MediaInfo(this, mediaRefName, type, ext, byteSize);
		}

		private static string ReadStream(Stream stream)
		{
			// This method is especially designed to read fake streams, expandable streams, and open streams (that aren't at the end of the file)
			Byte[] data = new byte[stream.Length];
			int bytesSoFar = 0;
			int bytesRead;
			while (bytesSoFar < data.Length && (bytesRead = stream.Read(data, bytesSoFar, data.Length - bytesSoFar)) > 0)
			{
				bytesSoFar += bytesRead;
			}
			// Decoded as UTF-8 whatever the stored encoding; a leading byte-order mark is kept as
			// a character.
			return Encoding.UTF8.GetString(data, 0, bytesSoFar);
		}

		private static ProjectNodeType ContentTypeFromRecord(DataRecord record)
		{
			if (record == null)
				return ProjectNodeType.MaxContentType;
			int i = record.ObjectTypeID;
			// Plain folders and project folders both map to Folder.
			if (i == (int)MpsObjectType.Project || i == (int)MpsObjectType.UserFolder)
				return ProjectNodeType.Folder;
			else if (i == (int)MpsObjectType.Page)
				return ProjectNodeType.Page;

			// MaxContentType is used as the "not exportable" marker by GetContent.
			return ProjectNodeType.MaxContentType;
		}
	}
	#endregion
}
