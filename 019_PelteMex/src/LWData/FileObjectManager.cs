using System;
using System.Collections;
using System.IO;
using System.Text;

using AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace PelteMex.LWData
{
	/// <summary>
	/// This class holds information about free space in the file - specifically, the position
	/// and size of a block of free storage.
	/// </summary>
	public class FreeRecord
	{
		/// <summary>
		/// The starting location of this block.
		/// </summary>
		public int position;

		/// <summary>
		/// The number of bytes in this block.
		/// </summary>
		public int size;

		/// <summary>
		/// The FreeRecord constructor must be supplied the position and size.
		/// </summary>
		/// <param name="pos">The starting position of this block.</param>
		/// <param name="sz">The size of this block.</param>
		public FreeRecord( int pos, int sz)
		{
			position = pos;
			size = sz;
		}
	}

	/// <summary>
	/// This is the base class for all managers that manage files containing FileObjects.
	/// Each manager writes its own header after the common file id.
	/// The methods of this class take position into consideration - they always position the
	/// file before writing.
	/// </summary>
	public abstract class FileObjectManager
	{
		/// <summary>
		/// Files managed by this manager obj start with this string
		/// </summary>
		public const string FileObjectId = "FileObjects";

		/// <summary>
		/// Increment this when you change the data format of the objects managed
		/// by this manager.
		/// </summary>
		private const Int16 CurrentVersionNumber = 1;

		/// <summary>
		/// Available spaces outside the payload of any object have this type
		/// </summary>
		private const byte RecordFree = 15;

		/// <summary>
		/// Object spaces have this type if they are being used to hold info
		/// </summary>
		private const byte RecordInUse = 126;

		/// <summary>
		/// This is how many extra bytes are added to required object space
		/// in order to account for the record header (version, type and size).
		/// </summary>
		private const int RecordOverhead = 7;

		/// <summary>
		/// This is the offset of the record size from the start of the record header -
		/// important to know for relocating record sizes.
		/// </summary>
		private const int RecordSizeOffset = 3;

		/// <summary>
		/// This is the offset of the type of space (free or in use) from the start of
		/// the record header.
		/// </summary>
		private const int RecordTypeOffset = 2;

		/// <summary>
		/// This constant controls the amount of extra space needed to bother allocating
		/// a new free space in the middle of an object. If, for example, there is only one
		/// byte left after making a partial allocation, it will be wasteful to tell the
		/// file that there's one 7-byte free space.
		/// </summary>
		private const int MinFreeRecordSalvage = RecordOverhead + 16;

		/// <summary>
		/// Subclasses that want to manage files should create these if they feel the need to.
		/// They will be created in Open if necessary, and left as is during Close.
		/// </summary>
		protected FileStream _file;
		protected BinaryReader _br;
		protected BinaryWriter _bw;

		/// <summary>
		/// The filename we last opened.
		/// </summary>
		protected string _filename;

		/// <summary>
		/// A collection of all available file spaces in sorted order.
		/// </summary>
		private ArrayList _freeRecords;

		protected TagManager _tagManager;	// Manager to manage word tags.
        
        protected TagManager _categoryManager;	// Manager to manage word categories.

		/// <summary>
		/// The subclass reads any header information it wrote previously and does any necessary
		/// initialization.
		/// </summary>
		/// <returns>False if bad manager file</returns>
		protected abstract bool ReadManagerSpecificHeader();

		/// <summary>
		/// The subclass should write any header information it needs to when it first
		/// creates the file.
		/// </summary>
		protected abstract void WriteManagerSpecificHeader();

		/// <summary>
		/// Whenever an object in file space is found by the initial pass thru the file, this
		/// method is called to tell the subclass to set itself up.
		/// </summary>
		/// <returns>False to delete this record, true to continue.</returns>
		protected abstract bool InitObject();

        /// <summary>
        /// Opens the file (creates it if it doesn't exist) and does an initial pass to find
        /// all of the existing objects, empty spaces, and legacy informaion.
        /// If the file can't be opened or read, it is deleted and recreated once.
        /// DO NOT RECURSE FROM ANY OVERRIDES.
        /// </summary>
        /// <param name="fname">Uh, filename...</param>
        /// <param name="tagMgr">This is the tag manager we need to deal with tags</param>
        /// <param name="categMgr">This is the category manager we need to deal with categories</param>
        /// <returns>True unless opening or reading the file causes errors.</returns>
        public bool Open( string fname, TagManager tagMgr, TagManager categMgr, bool isRetry = false)
		{
			_freeRecords = new ArrayList();
			_file = null;
			_br = null;
			_bw = null;
			_tagManager = tagMgr;
			_categoryManager = categMgr;

			_filename = fname;
			
			try
			{
				if( !File.Exists( _filename))
				{
					// Must be a new file, create it and write the initial header.
					_file = new FileStream(_filename, FileMode.CreateNew, FileAccess.ReadWrite);
					// Unicode encoding matches GetStringSize, which counts two bytes per
					// character.
					_br = new BinaryReader( _file, System.Text.Encoding.Unicode );
					_bw = new BinaryWriter( _file, System.Text.Encoding.Unicode );
					
					// If this fails, can anything be done about it?
					_bw.Write( FileObjectId); 
				
					// The subclass can write its own header here.
					WriteManagerSpecificHeader();
					Flush();
					return true;
				}
		
				// File exists, open it and check its validity:

				_file = new FileStream( _filename, FileMode.Open, FileAccess.ReadWrite);
				_br = new BinaryReader( _file, System.Text.Encoding.Unicode );
				_bw = new BinaryWriter( _file, System.Text.Encoding.Unicode );
			
				// Short-circuit order matters: the subclass header is read only after the id
				// matched, and the initial pass only after the header.
				if( ( _br.ReadString() != FileObjectId) || !ReadManagerSpecificHeader()  || !DoInitialPass() )
				{
					CloseAll();
					return false;
				}
				return true;
			} 
            catch (IOException) when (!isRetry)
            {
                // Handles are closed first so the delete can succeed; the retry flag limits this
                // to a single recreate.
                CloseAll();
                File.Delete(_filename);
                // On the retry a fresh empty file is created, so damaged data is discarded rather
                // than repaired.
                return Open(_filename, tagMgr, categMgr, true);
            }
            catch (UnauthorizedAccessException) when (!isRetry)
            {
                CloseAll();
                File.Delete(_filename);
                return Open(_filename, tagMgr, categMgr, true);
            }
            catch (Exception)
			{
				CloseAll();
				// Other exceptions, or any failure during the retry, close the handles and
				// propagate to the caller.
				throw;
			}
		}

		/// <summary>
		/// Helper method closes all file handles if they're open. There's no risk of
		/// exceptions here since what is requested (to close the files) is being done
		/// anyway.
		/// </summary>
		private void CloseAll()
		{
			// Closing the stream before the reader and writer is fine because they close the same
			// stream again without error.
			if (_file != null)
				_file.Close();
			if( _br != null)
				_br.Close();
			if( _bw != null)
				_bw.Close();
		}

		/// <summary>
		/// Makes the first pass through the file, in which the subclass handles any extra info
		/// and the base class validates the file format.
		/// </summary>
		/// <returns>True; damaged regions are recovered and reported as they are found.</returns>
		private bool DoInitialPass()
		{
			int curPos = (int)_br.BaseStream.Position;
			bool wasError = false;

			while( curPos < _br.BaseStream.Length)
			{
				// Re-seeking every loop is needed because InitObject may leave the reader anywhere
				// inside the record.
				_br.BaseStream.Seek( curPos, SeekOrigin.Begin ); // The subclasses may change this

				// Each record header is 7 bytes: Int16 version at offset 0, type byte at 2, Int32
				// size at 3.
				if( _br.ReadInt16() != CurrentVersionNumber)
				{
					ShowErrorPrompt("Error in data file version", curPos);
					wasError = true;
					curPos = RecoverFromError( curPos); // Bump past possible object
					continue;
				}
				byte recType = _br.ReadByte();
				int recSize = _br.ReadInt32();

				if( recSize < RecordOverhead)
				{
					ShowErrorPrompt("Error in data file record size", curPos);
					wasError = true;
					curPos = RecoverFromError( curPos); // Bump past possible object
					continue;
				}

				if( recType == RecordFree)
				{
					// The record size includes the 7-byte header, so curPos + recSize lands on the
					// next header.
					AddFreeRecord( curPos, recSize);
				}
				else if( recType == RecordInUse)
				{
					if( !InitObject() )
					{
						ShowErrorPrompt("Error loading data object", curPos);
						wasError = true;
						curPos = RecoverFromError( curPos); // Bump past possible object
						continue;
					}
				}
				else
				{
					ShowErrorPrompt("Error in data file record type", curPos);
					wasError = true;
					curPos = RecoverFromError( curPos); // Bump past possible object
					continue;
				}

				// Move the file pointer pass this space, onto the possible start of
				// the next space(next loop should read the version num).
				curPos += recSize;
			}

			// Always true; damage is reported to the user and skipped rather than failing the
			// open.
			return true;
		}

		/// <summary>
		/// This method is called if an inconsistency is found in the file format.
		/// Starting one byte past the position where the error was found, it scans forward
		/// byte by byte for a plausible record header: the current version number, a free or
		/// in-use type, a size of at least RecordOverhead and a record that fits in the file.
		/// The skipped span is turned into a free record and the header's position returned.
		/// If no header is found, or reading fails, the file is truncated at the error position.
		/// </summary>
		/// <param name="pos">Our current position in the file. Some error occurred here
		///	while we were reading.</param>
		/// <returns>The position at which the initial pass should continue.</returns>
		private int RecoverFromError( int pos)
		{
			// Scanning starts one byte past the bad header so the same bytes are not matched
			// again.
			int sp = pos + 1;
			try
			{
				for(; sp < _br.BaseStream.Length; ++sp)
				{
					_br.BaseStream.Seek( sp, SeekOrigin.Begin);
				
					// Reads near the end of the file can run past it; the resulting
					// EndOfStreamException is an IOException and is handled below.
					short recsVer = _br.ReadInt16();
					byte recsTyp = _br.ReadByte();
					int recsSz = _br.ReadInt32();

					// We might have a match on type and size - check version first:
					if( recsVer != CurrentVersionNumber)
						continue;

					if( (recsTyp != RecordFree) && (recsTyp != RecordInUse))
						continue;

					if( recsSz < RecordOverhead )
						continue;

					// The record must fit in the file.
					if( (sp+recsSz) > _br.BaseStream.Length)
						continue;

					// The skipped span must hold a whole free record header.
					if( (sp-pos) < RecordOverhead)
						continue;

					// Best match so far, what about free record
					NewFreeRecord( pos, (sp-pos));
					Flush();
					return sp;					
				}
				// Still no match, return end of file
				_file.SetLength( pos);
				Flush();
					
				return (int)_br.BaseStream.Length;
			}
			catch(IOException)
			{
				// If we can't read from the file for some reason, truncate at the current spot:
				_file.SetLength( pos);
				Flush();
				return  (int)_br.BaseStream.Length;
			}
		}

		/// <summary>
		/// Formats and displays an error prompt in a message box.
		/// </summary>
		/// <param name="prompt">The body of the prompt, we will append the 
		/// file name to it.</param>
		/// <param name="pos">The position in the file where the error occurs.</param>
		private void ShowErrorPrompt( string prompt, int pos)
		{
			prompt += " : ";
			if( _filename != null && _filename.Length > 0)
			{
				FileInfo fi = new FileInfo( _filename);
				prompt += fi.Name;
			}
			prompt = prompt + " (" + pos.ToString() + ")";
			// Shown once per damaged region during the initial pass, so opening a badly damaged
			// file can raise several prompts.
			MessageBox.Show( prompt );
		}

		/// <summary>
		/// Flushes the file if it is open.
		/// </summary>
		public void Flush()
		{
			if( _file != null)
				_file.Flush();
		}

		/// <summary>
		/// Call this when you want to save a new object - it returns the properly positioned
		/// file location to insert a new record into.
		/// </summary>
		/// <param name="nBytes">Number of bytes required for the new object.</param>
		/// <returns>File Position to actually save the object.</returns>
        protected int FileAllocate(int nBytes)
		{
			// Requests are compared against free sizes that include their headers, so the header
			// is added first.
			nBytes += RecordOverhead; // Leave room for record overhead.

            // Binary Search is used for speed here. If we ever accumulate enough records, it
            // might pay off.
            int lowerBd = 0;
			int upperBd = _freeRecords.Count - 1;
			int match = 0;

			while( lowerBd <= upperBd)
			{
				match = (lowerBd + upperBd) / 2;
				int nItem = ((FreeRecord)(_freeRecords[match])).size;
				// Free records are kept sorted by size ascending, which this binary search relies
				// on.
				if( nBytes < nItem)
					upperBd = match - 1;
				else if( nBytes > nItem)
					lowerBd = match + 1;
				else
				{
					// found a match
					int pos = ((FreeRecord)(_freeRecords[match])).position;
					ConvertFreeToInUse( match);
					Flush();
					// The returned position is past the header, where the object's payload starts.
					return pos + RecordOverhead;
				}
			}
			// Not found, check next record up:
			for( ; match < _freeRecords.Count; ++match)
			{
				int nItem = ((FreeRecord)(_freeRecords[match])).size;
				
				if( nItem > nBytes)
				{
					int pos = ((FreeRecord)(_freeRecords[match])).position;

					ConvertFreeToInUse( match);

					// At this point, if there's enough left over, make it into a free
					// record, otherwise forget it.
					if(( nItem - nBytes) >= MinFreeRecordSalvage)
					{
						// write in the new size of the orig record
						_bw.BaseStream.Seek( pos + RecordSizeOffset, SeekOrigin.Begin);
						// The in-use record is shrunk to exactly nBytes so the split-off free
						// record starts right after it.
						_bw.Write( nBytes);
						int newPos = (pos + nBytes);
						int newSize = (nItem - nBytes);
						_bw.BaseStream.Seek(newPos, SeekOrigin.Begin);
						_bw.Write( CurrentVersionNumber);
						_bw.Write( RecordFree);
						_bw.Write( newSize);
						AddFreeRecord( newPos, newSize);
					}
					Flush();
					return pos + RecordOverhead;
				}
			}
			// Still no match, get more file, leave room for overhead
			int loc = (int)_file.Length;
			// The file grows by the payload plus the 7-byte header.
			_file.SetLength( loc + nBytes);
			_bw.BaseStream.Seek( loc, SeekOrigin.Begin);
			_bw.Write( CurrentVersionNumber);
			_bw.Write( RecordInUse);
			_bw.Write( nBytes);
			Flush();
			return loc + RecordOverhead;
		}

		/// <summary>
		/// Update file and memory to reflect the change from a free space to an object.
		/// </summary>
		/// <param name="idx">Index to the free space in the free space list.</param>
		private void ConvertFreeToInUse( int idx)
		{
			// Change the space type.
			int pos = ((FreeRecord)(_freeRecords[idx])).position;

			// Removing the entry before the write keeps the list from pointing at a block that is
			// now in use.
			_freeRecords.RemoveAt( idx );
			_bw.BaseStream.Seek( pos+RecordTypeOffset, SeekOrigin.Begin);
			_bw.Write( RecordInUse);
		}

        /// <summary>
        /// Call this when you need more room for an existing object due to a change in the object.
        /// It returns the properly positioned file location to insert the modified record.
        /// NOTE - THIS DOES NOT REWRITE THE OBJECT INTO THE FILE. THE CALLING PROGRAM SHOULD DO THIS
        /// IMMEDIATELY.
        /// </summary>
        /// <param name="oldLoc">The object's current location in the file.</param>
        /// <param name="nBytes">Number of bytes required for the new version of the object.</param>
        /// <returns>File Position to actually save the object, or -1 if the location is not
        /// valid or there is no more room in the file.</returns>
        protected int FileReallocate(int oldLoc, int nBytes)
		{
			if (oldLoc < 4) return -1;
            // Seeks to the size field: payload start minus 7 plus 3, i.e. oldLoc - 4.
            _br.BaseStream.Seek(oldLoc - RecordSizeOffset - 1, SeekOrigin.Begin);
            var curRecSize = _br.ReadInt32();
            // The record already holds the new size plus header, so the object stays in place.
            if (curRecSize >= nBytes + RecordOverhead)
                return oldLoc;

            int newLoc;
            // The new space is allocated before the old one is freed, so the old block is never
            // handed back as the new location.
            if ((newLoc = FileAllocate(nBytes)) < 0)
                return -1;

            FileFree(oldLoc);
            return newLoc;
        }

		/// <summary>
		/// This method frees a space in the file, making the necessary records, and coalescing
		/// it with adjacent spaces if possible.
		/// </summary>
		/// <param name="location">Location in file to free (at the first byte past the
		/// internal record overhead).</param>
		protected void FileFree(int location)
		{
			// 1) Read the record size, and find the space that i'm replacing.
			int sz;
            try
            {
                // The location is a payload position; the size field sits 4 bytes before it.
                _br.BaseStream.Seek(location - RecordSizeOffset - 1, SeekOrigin.Begin);
                sz = _br.ReadInt32();
            }
			catch(IOException)
			{
				// File deleted externally or not positioned.
				// error has already been dealt with
				// don't bother doing anything more.
				return;
            }
            // From here location is the record header, which is what free records store.
            location -= RecordOverhead; // Position at start of object for free list rebuild.

			// 2) The record we're going to write out is immediately followed with a free
			// record (we want to combine them) - first make sure there's space, it's free,
			// and lump my size + next one, move location to here:
			_br.BaseStream.Seek( location+sz+RecordTypeOffset, SeekOrigin.Begin);
			// The next record's type is only read when it lies inside the file; the last record
			// has no successor.
			if(_br.BaseStream.Position < _br.BaseStream.Length && _br.ReadByte() == RecordFree)
			{
				// Have to goof with free records here :
				RemoveFreeRecord( location + sz);
				// The reader now sits on the next record's size field, right after its type byte.
				sz += _br.ReadInt32();
			}

			// 3) Search existing free records for one that this new space would be immediately
			// after, and merge this space into it.
			for( int i = 0; i < _freeRecords.Count; ++i)
			{
				int nPos = ((FreeRecord)(_freeRecords[i])).position;
				int nSz = ((FreeRecord)(_freeRecords[i])).size;
				// A free block ending exactly at this record absorbs it, keeping only the earlier
				// header.
				if( (nPos + nSz) == location)
				{
					sz += nSz; // Add size from free rec
					RemoveFreeRecord( nPos); // Remove that free rec
					// Removing then re-adding keeps the list sorted by the new, larger size.
					AddFreeRecord( nPos, sz); // Update free rec list w/ new size at location
					_bw.BaseStream.Seek( nPos + RecordSizeOffset, SeekOrigin.Begin);
					_bw.Write( sz); // Save new record size
					Flush();
					return;
				}
			}
			
			// 4) Else create a new free record with old position and new size
			NewFreeRecord( location, sz);
		}

		private void NewFreeRecord( int location, int newSz)
		{
			// Add it to free record memory list, too
			AddFreeRecord( location, newSz);
			
			// Create a new free record with this size:
			_bw.BaseStream.Seek( location , SeekOrigin.Begin);
			_bw.Write( CurrentVersionNumber);
			_bw.Write( RecordFree);
			_bw.Write( newSz );
			Flush();
		}

		/// <summary>
		/// This helper method adds a previously unknown free record to the in memory list.
		/// </summary>
		/// <param name="loc">Position in file of free record.</param>
		/// <param name="sz">Size of free record.</param>
		private void AddFreeRecord( int loc, int sz)
		{
			// Binary Search for speed
            int lowerBd = 0;
			int upperBd = _freeRecords.Count - 1;
			int match = 0;

			bool exact = true;
			while( lowerBd <= upperBd)
			{
				match = (lowerBd + upperBd) / 2;
				// Sorted by size; records of equal size may sit in any position order.
				int nItem = ((FreeRecord)(_freeRecords[match])).size;
				if( sz < nItem)
				{
					upperBd = match - 1;
					exact = true;
				}
				else if( sz > nItem)
				{
					lowerBd = match + 1;
					exact = false;
				}
				else
				{
					exact = true;
					break;
				}
			}
			// When the last step moved right, the new item belongs after the probed one, e.g.
			// inserting 50 into [30] gives index 1.
			if( !exact)
				++match;
			FreeRecord inserted = new FreeRecord( loc, sz);
			_freeRecords.Insert(match, inserted);
		}

		/// <summary>
		/// This helper method removes a free record from the in memory list.
		/// </summary>
		/// <param name="location">Position in file of free record to remove.</param>
		private void RemoveFreeRecord( int location)
		{
			// Linear search because the list is sorted by size, not position.
			for( int i = 0; i < _freeRecords.Count; ++i)
			{
				if( ((FreeRecord)(_freeRecords[i])).position == location)
				{
					_freeRecords.RemoveAt( i);
					return;
				}
			}
		}
	}
}
