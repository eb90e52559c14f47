/*
 * Groups media records of one file type in a sorted folder keyed by reference name, plus a
 * case-insensitive index from media uid ("checksum:name") to record kept current by OnAdd and
 * OnRemove. Reference calls go to the record named by the caller, which is created on first use,
 * and CommitReferences then commits every media record in the folder. Uid lookups that miss fall
 * back to re-keying entries whose uid contains a backslash, renaming those records from a hash of
 * their stored data. Only the file type is serialized with the folder; the uid index is not.
 */
using DataManager;
using PelteMex.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProjectSys {
  public class MpsMediaCacheFolder : SortedDataFolder
  {
    private const byte _currentVersion = 1;

    /// <summary>
    /// Ignores case, so "2048:ABC" and "2048:abc" find the same record; only records with a media
    /// name at the time of adding are indexed.
    /// </summary>
    private Dictionary<string, MediaDataRecord> _mediaUids;

    public override int ObjectTypeID => 1023;

    public FileType FileType { get; private set; }  // Image, Audio

    public MpsMediaCacheFolder() : this(FileType.Unknown, "Media")
    {}

    public MpsMediaCacheFolder(FileType fileType, string name) : base(name)
    {
      FileType = fileType;
      _mediaUids = new Dictionary<string, MediaDataRecord>(StringComparer.OrdinalIgnoreCase);
    }

    public bool AddReference(string refName, string mediaName, string fileName, FileType fileType, string refId)
    {
      // An existing record only gains the reference; the media name, file name and type passed in
      // are then ignored.
      MediaDataRecord record = GetRecord(refName) as MediaDataRecord;
      if (record != null)
        record.AddReference(refId);
      else 
      {
        if (String.IsNullOrEmpty(mediaName))
          return false;

        record = new MediaDataRecord(refName, mediaName, fileName, fileType, refId);
        // Must run before Add, because OnAdd keys the uid index with GetMediaUid, which includes
        // the checksum; a 2,048-byte file is indexed under "2048:" plus its media name.
        record.ComputeCheckSum();
        Add(record);
      }
      return true;
    }

    public bool AddReference(string refName, string mediaName, byte[] data, FileType fileType, string refId)
    {
      MediaDataRecord record = GetRecord(refName) as MediaDataRecord;
      if (record != null)
        record.AddReference(refId);
      else 
      {
        // No checksum is set here, so the record is indexed under "0:" plus its media name, or not
        // at all when that name is empty; SaveBytes sets the length only later.
        record = new MediaDataRecord(refName, mediaName, data, fileType, refId);
        Add(record);
      }
      return true;
    }

    public bool RemoveReference(string refName, string refId)
    {
      MediaDataRecord record = GetRecord(refName) as MediaDataRecord;
      if (record == null)
        return false;
      return record.RemoveReference(refId);
    }

    // remove any references that start with this string
    public bool RemoveReferenceBranch(string refIdStartsWith)
    {
      int numRecs = Count;
      for (int recIdx = 0; recIdx < numRecs; recIdx++)
      {
        MediaDataRecord mediaRecord = this[recIdx] as MediaDataRecord;
        if (mediaRecord == null)
          continue;

        // Stops at the first record that reports failure; entries that are not media records are
        // skipped.
        if (!mediaRecord.RemoveReferenceBranch(refIdStartsWith))
          return false;
      }
      return true;
    }

    // call to remove or add media based on the counters
    public bool CommitReferences(out MpsMediaCacheManager.CommitResult result)
    {
      result = MpsMediaCacheManager.CommitResult.NoChange;

      List<DataRecord> contents = GetContents(false);
      bool success = true;
      foreach (DataRecord record in contents)
      {
        // 1034 is MediaDataRecord's ObjectTypeID, so the cast below only sees media records.
        if (record.ObjectTypeID != 1034)
          continue;
        MediaDataRecord mediaRecord = (MediaDataRecord)record;
        // result gathers every record's outcome, while success fails if any record fails.
        if (!mediaRecord.CommitReferences(out var recordResult))
          success = false;
        result |= recordResult;
      }
      return success;
    }

    public MediaDataRecord GetRecordByMediaUid(string mediaUid)
    {
      MediaDataRecord result;
      // A miss triggers the re-keying pass, which can also return null.
      if (!_mediaUids.TryGetValue(mediaUid, out result))
        result = GetRecordFromStudioMedia(mediaUid);
      return result;
    }

    // In the studio, headers are stored with a file name and CRC... then this
    // media data is resaved into the file.
    private MediaDataRecord GetRecordFromStudioMedia(string mediaUid)
    {
      // Only uids containing a backslash are re-keyed; when there are none the lookup fails
      // straight away.
      List<string> bogusUids = _mediaUids.Keys.Where(uid => uid.Contains('\\')).ToList();
      if (bogusUids.Any())
      {
        // ToList runs every load and rename before any dictionary key changes; records without alt
        // streams keep their name but are still re-keyed under their current uid.
        foreach (var swap in bogusUids.Select(id => {
          MediaDataRecord mediaRec = _mediaUids[id];
          if (mediaRec.AltStreams.Any())
          {
            mediaRec.AltStreams[0].Load((reader, _) =>
            {
              // The new media name is the MD5 of the first mebibyte of stream 0, the same rule
              // used for new files and byte arrays.
              mediaRec.ChangeMediaName(MediaDataRecord.CreateMediaNameForReader(reader));
              return true;
            });
          }
          return new { oldId = id, mediaRec };
        }).ToList())
        {
          _mediaUids.Remove(swap.oldId);
          _mediaUids[swap.mediaRec.GetMediaUid()] = swap.mediaRec;
        }

        // After re-keying, the requested uid is looked up once more.
        return _mediaUids.TryGetValue(mediaUid, out var result) ? result : null;
      }
      return null;
    }

    public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
    {
      MpsMediaCacheFolder folder = srcRecord as MpsMediaCacheFolder;
      if (folder == null)
        return false;
      if (!base.CopyOrClone(folder, bCopy))
        return false;

      // copy data
      _mediaUids = new Dictionary<string, MediaDataRecord>(folder._mediaUids, folder._mediaUids.Comparer);
      return true;
    }
    public override bool ReadData(BinaryReader reader)
    {
      if (!base.ReadData(reader))
        return false;

      // version
      reader.ReadByte();

      // Must read in the order WriteData writes: version byte, then file type.
      FileType = (FileType)reader.ReadInt32();
      return true;
    }

    public override bool WriteData(BinaryWriter writer)
    {
      if (!base.WriteData(writer))
        return false;

      // version
      writer.Write(_currentVersion);

      writer.Write((Int32)FileType);
      return true;
    }

    protected override void OnAdd(DataRecord record)
    {
      if ((record is MediaDataRecord mediaRec) && !string.IsNullOrEmpty(mediaRec.MediaName))
      {
        // A later record with the same uid replaces the earlier one in the index.
        _mediaUids[mediaRec.GetMediaUid()] = mediaRec;
      }
      base.OnAdd(record);
    }

    protected override void OnRemove(DataRecord record)
    {
      if (record is MediaDataRecord mediaRec)
      {
        // Removes by the record's current uid, so the index entry goes only if the media name and
        // checksum still give the key it was added under.
        _mediaUids.Remove(mediaRec.GetMediaUid());
      }
      base.OnRemove(record);
    }
  }   // MpsMediaCacheFolder

}
