/*
 * Models the header of one VFAT record: block type, object type, record and owner IDs, sizes,
 * reference count and compression flags, plus a location that is never written to disk. ReadData
 * and WriteData move these values to and from a binary stream in the same field order, guarded by
 * a token and a version byte. DataLocation offsets the record's position by HdrSize to find where
 * its data starts. Copy and clone helpers duplicate a header, and both SetCompression overloads
 * change only the low byte of the flags.
 */
using System;
using System.IO;

namespace DataManager
{
	using int8 = sbyte;
	using uint8 = byte;
	using int16 = short;
	using uint16 = ushort;
	using int32 = int;
	using uint32 = uint;
	using int64 = long;
	using uint64 = ulong;

	////////////////////////////////////////////////////////////////////////
	public class VFatRecord
	{
		[System.Flags]
		public enum Flags :  uint32
		{
			CompressedUsingDotNet = 0x001,
			CompressedUsingZipLib = 0x002,
			CompressedAllFlags = 0x0ff
		}

		/// <summary>
		/// Packs the four characters little-endian into one int, so BinaryWriter emits the bytes in
		/// the order V, F, A, T.
		/// </summary>
		public const int32 RecordToken = 'V' | ('F' << 8) | ('A' << 16) | ('T' << 24);
		public const uint8 CurrentVersion = 1;
		public const int32 HdrSize = sizeof(int32) + sizeof(uint8) + sizeof(uint8) + sizeof(int32) + sizeof(int32)
			+ sizeof(int32) + sizeof(int32) + sizeof(int32) + sizeof(int32) + sizeof(uint32) + sizeof(int32) + sizeof(int32)
			+ sizeof(int32) + sizeof(int32); // see ReadData and WriteData

		/// -------------------------------------------------------------------
		////////////////////////////////////////////////////////////////////////
		public VFatBlockType _type;
		public int32 _objectTypeID;
		public int32 _recordUID;
		public int32 _recordSize;
		public int32 _dataSize;
		public int32 _ownerUID;
		public int32 _refCount;
		public VFatRecord.Flags _flags;
		// Utility members
		public int32 _recordLoc; // Not saved to disk

		/// <summary>
		/// Example: a record at 1000 gives 1000 + HdrSize. On a fresh or cloned record _recordLoc
		/// is -1, so check that a location was set first.
		/// </summary>
		public int DataLocation
		{
			get => _recordLoc + HdrSize;
		}

		/// <summary>
		/// True if either compression bit is set. A bit from 0x004 to 0x0ff on its own counts as
		/// uncompressed, even though SetCompression(Flags) keeps it.
		/// </summary>
		public bool IsCompressed
        {
			get => (_flags & (Flags.CompressedUsingDotNet | Flags.CompressedUsingZipLib)) != 0;
        }
		public bool IsCompressedUsingDotNet
		{
			get => (_flags & Flags.CompressedUsingDotNet) != 0;
		}

		public bool IsCompressedUsingZipLib
		{
			get => (_flags & Flags.CompressedUsingZipLib) != 0;
		}

		/// -------------------------------------------------------------------
		////////////////////////////////////////////////////////////////////////
		public VFatRecord()
		{
			Reset();
		}

		public VFatRecord(VFatBlockType type, int recordLoc, int recordSize) : this()
		{
			Set(type, recordLoc, recordSize);
		}

		public VFatRecord(int objectType, VFatBlockType blockType) : this()
		{
			_type = blockType;
			_objectTypeID = objectType;
		}

		public void Set(VFatBlockType type, int recordLoc, int recordSize)
		{
			_type = type;
			_recordLoc = recordLoc;
			_recordSize = recordSize;
		}

		/// <summary>
		/// Clears the low byte first, so at most one compression bit remains. Default maps to
		/// DotNet, and any other value leaves the low byte zero.
		/// </summary>
		public void SetCompression(RecordCompressionEnum compression)
		{
			// compression flags are stored in the bottom byte of flags
			_flags &= (Flags)0xffffff00;

			if (compression == RecordCompressionEnum.ZipLib)
            {
				_flags |= Flags.CompressedUsingZipLib;
            }
			else if (compression == RecordCompressionEnum.DotNet)
			{
				_flags |= Flags.CompressedUsingDotNet;
			}
			else if (compression == RecordCompressionEnum.Default)
			{
				_flags |= Flags.CompressedUsingDotNet;
			}
		}

		public void SetCompression(Flags flags)
		{
			// compression flags are stored in the bottom byte of flags
			_flags &= (Flags)0xffffff00;
			// Masking with CompressedAllFlags stops caller bits above the low byte from reaching
			// the upper flags.
			_flags |= flags & Flags.CompressedAllFlags;
		}

		public VFatRecord NewCopyOrClone(bool bCopy)
		{
			VFatRecord record = new VFatRecord();
			if (!record.CopyOrClone(this, bCopy))
				return null;

			return record;
		}

		public bool CopyOrClone(VFatRecord srcRecord, bool bCopy)
		{
			// Copy data
			_type = srcRecord._type;
			_objectTypeID = srcRecord._objectTypeID;
			_dataSize = srcRecord._dataSize;
			_refCount = srcRecord._refCount;
			_flags = srcRecord._flags;

			// A copy keeps UID, location, size and owner. A clone resets them to the same unset
			// values Reset uses, while type, data size, ref count and flags carry over in both
			// cases.
			if (bCopy)
			{
				_recordUID = srcRecord._recordUID;
				_recordLoc = srcRecord._recordLoc;
				_recordSize = srcRecord._recordSize;
				_ownerUID = srcRecord._ownerUID;
			}
			else
			{
				_recordUID = -1;
				_recordLoc = -1;
				_recordSize = 0;
				_ownerUID = -1;
			}

			return true;
		}

		public void Reset()
		{
			// -1 marks an unset UID, owner and location; zero is used for sizes, count and flags.
			_type = VFatBlockType.Unknown;
			_objectTypeID = 0;
			_recordUID = -1;
			_recordSize = 0;
			_dataSize = 0;
			_ownerUID = -1;
			_refCount = 0;
			_flags = 0;
			_recordLoc = -1;
		}

		/// <summary>
		/// Returns false on a wrong token, on a version other than CurrentVersion, or on any
		/// exception such as reaching the end of the stream. Fields read before an exception stay
		/// overwritten.
		/// </summary>
		public bool ReadData(BinaryReader reader)
		{
			// NOTE: When adding things here, remember to update HdrSize
			try
			{
				if (reader.ReadInt32() != RecordToken)
					return false;

				uint8 Version = reader.ReadByte();
				if (Version != CurrentVersion)
					return false;

				_type = (VFatBlockType)reader.ReadByte();
				_objectTypeID = reader.ReadInt32();
				_recordUID = reader.ReadInt32();
				_recordSize = reader.ReadInt32();
				_dataSize = reader.ReadInt32();
				_ownerUID = reader.ReadInt32();
				_refCount = reader.ReadInt32();
				_flags = (Flags)reader.ReadUInt32();

				// The reserved ints are read and discarded only to move the stream past them.
				int32 _reserved1 = reader.ReadInt32();
				int32 _reserved2 = reader.ReadInt32();
				int32 _reserved3 = reader.ReadInt32();
				int32 _reserved4 = reader.ReadInt32();
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Field order must mirror ReadData exactly, since the stream carries no field tags; the
		/// reserved slots are written as zero.
		/// </summary>
		public void WriteData(BinaryWriter writer)
		{
			// NOTE: When adding things here, remember to update HdrSize
			writer.Write(RecordToken);
			writer.Write(CurrentVersion);
			writer.Write((byte)_type);
			writer.Write(_objectTypeID);
			writer.Write(_recordUID);
			writer.Write(_recordSize);
			writer.Write(_dataSize);
			writer.Write(_ownerUID);
			writer.Write(_refCount);
			writer.Write((UInt32)_flags);

			int _reserved1 = 0;
			int _reserved2 = 0;
			int _reserved3 = 0;
			int _reserved4 = 0;
			writer.Write(_reserved1);
			writer.Write(_reserved2);
			writer.Write(_reserved3);
			writer.Write(_reserved4);
		}
	} // end VFatRecord
} // end DataManager
