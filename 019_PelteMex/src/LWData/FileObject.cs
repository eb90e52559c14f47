using System;
using System.IO;

namespace PelteMex.LWData
{
	/// <summary>
	/// This is the abstract base class for all objects that can be stored in the 
	/// FileObjectManager class.
	/// </summary>
	public abstract class FileObject
	{
		/// <summary>
		/// This is the location of the object in the file.
		/// </summary>
		int location;
		public int Location
		{
			get
			{
				return location;
			}
			set
			{
				location = value;
			}
		}


		/// <summary>
		/// This method should load an object from the given, already positioned, binary reader.
		/// </summary>
		/// <param name="br">The BinaryReader from which the method should read.</param>
		/// <returns>True unless the object load failed.</returns>
		public abstract bool Load(BinaryReader br);

		/// <summary>
		/// This method should write an object to the given, already positioned, binary writer.
		/// </summary>
		/// <param name="bw">The BinaryWriter to which the method should write.</param>
		/// <returns>True unless the location can't be positioned, or the write fails.</returns>
		public abstract bool Write(BinaryWriter bw);

		/// <summary>
		/// Call this method to save an object that has changed.
		/// The subclasses should do what's necessary to insure that the object has
		/// a file space big enough to hold it, then call Write.
		/// </summary>
		/// <param name="bw">The BinaryWriter target for all these writing activities.</param>
		/// <returns>True unless Write fails.</returns>
		public bool Save(BinaryWriter bw)
		{
			if (!Write(bw))
				return false;

			// Flushing only after a successful Write keeps a failed write from being pushed to
			// disk.
			bw.Flush();
			return true;
		}


		/// <summary>
		/// Any object that needs to be written to the FileObjectManager file needs to be able
		/// to specify its size in bytes. The FileObjectManager can manage this dynamically,
		/// and with respect to an estimate of that size before the object is written.
		/// </summary>
		/// <returns>The size of the object, if it were written to the file in its current form.</returns>
        public abstract int GetSize();

		/// <summary>
		/// This static method is useful for calculating the storage necessary for Strings
		/// where the maximum length is unknown.
		/// </summary>
		/// <param name="str">The string for which we want to know the size.</param>
		/// <returns>The size of the string, in bytes, if it were stored anywhere.</returns>
		public static int GetStringSize( string str)
		{
			// First, how many bytes would it take to store the string itself?
            int len = ( str.Length * 2 );

            // Adds the length-prefix bytes of a 7-bit encoded length, e.g. a 100-char string is
            // 200 bytes plus a 2-byte prefix = 202.
            if( len <= 127  ) // 7 bits, 7f
                ++len;

            else if( len <= 16383 ) // 14 bits, 3fff
                len += 2;

            else if (len <= 2097151) // 21 bits, 1fffff
                len += 3;

            else
                len += 4;

			return len;
		}

		/// <summary>
		/// This method reads an arbitrary-length string array from the given binary reader
		/// into the given output variable.
		/// </summary>
		/// <param name="br">The BinaryReader from which we will read the array.</param>
		/// <param name="tags">The string[] into which we will read the array.</param>
		/// <returns>False if an IOException occurs.</returns>
		public static bool ReadStringArray( BinaryReader br, out string[] tags)
		{
			bool success = true;
			try
			{
				// First read the number of strings we want to read
				int nTags = br.ReadInt32();
				// If the number is zero, that tells us we should skip the array and set tags to null.
				if( nTags == 0)
				{
					// A zero count reads back as null, not an empty array; WriteStringArray writes
					// null as zero too, so both become null.
					tags = null;
					return true;
				}
				// Now we know how many slots to create.
				tags = new String[ nTags];
				// We need to tell br to read each string since there's no method for arrays.
				for( int i = 0; i < nTags; ++i)
					tags[i] = br.ReadString();
			}
			catch(IOException)
			{
				tags = null;
				success = false;
			}
			return success;
		}

		/// <summary>
		/// This method writes an arbitrary-length string array to the given binary writer.
		/// </summary>
		/// <param name="bw">The BinaryWriter to which we will write the array.</param>
		/// <param name="tags">The string[] we want to write.</param>
		/// <returns>False if an IOException occurs.</returns>
		public static bool WriteStringArray( BinaryWriter bw, string[] tags)
		{
			// A string[] array is a pretty simple thing to write:
			try
			{
				int nTags;
				if( tags == null)
				{
					// Null and empty arrays are both written as count 0 and so both read back as
					// null.
					nTags = 0; // Zero-length array for tags
					bw.Write( nTags);
					return true;
				}
				nTags = tags.Length;
				bw.Write( nTags); // Write the array size
				for( int i = 0; i < nTags; ++i)
					bw.Write( tags[i] ); // Write each string
				return true;
			}
			catch(IOException)
			{
				return false;
			}
		}

		/// <summary>
		/// This method knows how much space an array of strings as defined by the methods
		/// immediately above will presumably take. It allows the calculation to be done 
		/// in one spot, so it's easy to change if necessary.
		/// </summary>
		/// <param name="tags">The input array.</param>
		/// <returns>The size in bytes that the array will take.</returns>
		public static int GetStringArraySize( string[] tags)
		{
			// Each array has an int that tells how long it is.
			int len = 4;

            // Matches WriteStringArray: a 4-byte count plus each string's size, so null costs 4
            // bytes.
            if (tags != null)
                for( int i = 0; i < tags.Length; ++i)
				    len += FileObject.GetStringSize( tags[i]); // Add each string's size
			return len;
		}
	}
}
