using System;
using System.IO;

namespace PelteMex.LWData
{
	/// <summary>
	/// This object maintains information for a file type that supports tagging. It relates
	/// a list of user-defined tags with a specific file.
	/// </summary>
	public class TaggedFileObject : FileObject
	{
		private const Int16 CurrentVersionNumber = 1;
		string filename;
		string[] tags;

		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		public string[] Tags
		{
			get { return tags; }
			set { tags = value; }
		}

        /// <summary>
        /// Creates a new file tag object
        /// </summary>
		public TaggedFileObject()
		{
		}

		/// <summary>
		/// Only version 1 is read; any other version fails without reading further.
		/// </summary>
		public override bool Load(BinaryReader br)
		{
			Int16 vID = br.ReadInt16();
			if (vID != CurrentVersionNumber)
				return false;
			filename = br.ReadString();
			if (!ReadStringArray(br, out tags))
				return false;
			return true;
		}

        public override bool Write(System.IO.BinaryWriter bw)
		{
			bw.Write(CurrentVersionNumber);
			bw.Write(filename);
			if (!WriteStringArray(bw, tags))
				return false;
			return true;
		}

		/// <summary>
		/// Must match exactly what Write emits: the two-byte version plus the string and array
		/// sizes.
		/// </summary>
		public override int GetSize()
		{
			int size = 2; // version number
			size += GetStringSize(filename);
			size += GetStringArraySize(tags);
			return size;
		}
	}
}
