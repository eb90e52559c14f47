using System.IO;
using DataManager;

namespace ProjectSys
{
	public class MpsGadget : MpsFolder
	{
		//--------------------------------------------------------
		// Data Members
		//--------------------------------------------------------
		private const byte _currentVersion = 1;
		/// <summary>
		/// The gadget payload occupies stream 0, which is why the thumbnail moves to slot 1.
		/// </summary>
		private const int GADGET_STREAM_INDEX = 0;

		protected override int THUMBNAIL_STREAM_INDEX { get { return 1; } }

		//------------------------------------------------------
		// DataRecord overrides
		//------------------------------------------------------
		public override int ObjectTypeID
		{
			get { return 1035; }
		}

		//----------------------------------------------------------
		// Constructors/Destructor
		//----------------------------------------------------------
		public MpsGadget()
		{
			this.Init();
		}

		private void Init()
		{
		}

		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			// Only accepts a source of type MpsGadget; any other source fails before the base copy
			// runs.
			if (!(srcRecord is MpsGadget))
				return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			return true;
		}

		//---------------------------------------------------------
		// I/O Methods
		//---------------------------------------------------------
		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			//
			// read object format version
			//
			reader.ReadByte();

			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;

			//
			// Write object format version
			//
			writer.Write(_currentVersion);

			return true;
		}
	}
}
