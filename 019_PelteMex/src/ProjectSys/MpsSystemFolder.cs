/*
 * Sorted folder tagged with a system folder type, which is persisted as a 32-bit integer right
 * after the base folder data. MpsFolder.OnAdd recognises records with type identifier 1020 and,
 * when the folder type is Macros, keeps the folder as its macro store.
 */
using System;
using System.IO;
using DataManager;

namespace ProjectSys
{
	//*********************************************************
	// MpsSystemFolder class
	//*********************************************************
	public class MpsSystemFolder : SortedDataFolder
	{
		//------------------------------------------------------
		// DataRecord overrides
		//------------------------------------------------------
		public override int ObjectTypeID
		{
			get { return 1020; }
		}

		/// <summary>
		/// Set only by the constructor, CopyOrClone or ReadData; the parameterless constructor
		/// leaves it at the enum's zero value until data is read.
		/// </summary>
		public SysFolderType FolderType { get; private set; }

		//------------------------------------------------------
		// Constructors/Destructor
		//------------------------------------------------------
		public MpsSystemFolder()
		{
		}

		public MpsSystemFolder(SysFolderType folderType, string name)
			: base(name)
		{
			this.FolderType = folderType;
		}

		//------------------------------------------------------
		// DataRecord overrides
		//------------------------------------------------------
		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			// Returns false without copying anything when the source is not a system folder.
			MpsSystemFolder folder = srcRecord as MpsSystemFolder;
			if (folder == null)
				return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			FolderType = folder.FolderType;

			return true;
		}

		//---------------------------------------------------------
		// I/O Methods
		//---------------------------------------------------------
		public override bool ReadData(BinaryReader reader)
		{
			//
			// read object parent version
			//
			if (!base.ReadData(reader))
				return false;

			// Read right after the base data, in the same position WriteData writes it.
			FolderType = (SysFolderType)(reader.ReadInt32());

			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			//
			// write object parent version
			//
			if (!base.WriteData(writer))
				return false;

			writer.Write((Int32)(FolderType));

			return true;
		}
	}
}
