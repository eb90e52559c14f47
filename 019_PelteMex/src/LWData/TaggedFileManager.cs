/*
 * Reads and writes the file-tags store, whose header must carry the "FileTags" marker. Each record
 * is loaded as a TaggedFileObject, and each of its tags is registered with the tag manager as a
 * file tag pointing at that record's file name.
 */
using System;


namespace PelteMex.LWData
{
	public class TaggedFileManager : FileObjectManager
	{
		const string fileId = "FileTags";

		protected override bool ReadManagerSpecificHeader()
		{
			if (_br.ReadString() != fileId)
				return false;
			return true;
		}

		protected override void WriteManagerSpecificHeader()
		{
			_bw.Write(fileId);
		}

		protected override bool InitObject()
		{
			TaggedFileObject tfo = new TaggedFileObject();
			tfo.Location = (Int32)_br.BaseStream.Position;
			if (tfo.Load(_br) == false)
				return false;
			if (tfo.Tags != null)
			{
				for (int i = 0; i < tfo.Tags.Length; i++)
				{
					_tagManager.Add(tfo.Tags[i], TagRefType.FileTag, tfo.Filename);
				}
			}
			return true;
		}
	}
}
