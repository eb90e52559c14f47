/*
 * Stores one media item as a database record: its media name, file type, a length-based checksum
 * and a list of reference ids. The media bytes themselves live in alternate stream 0, or in one
 * stream per frame for multi-frame images. Callers add and remove references, which only mark list
 * entries, and then call CommitReferences. It drops removed entries, deletes the record when no
 * reference is left, and otherwise embeds the media from a file, a byte array or the language
 * manager and saves it. A retry state records embedding failures, so a missing external file is
 * tried again on later commits while a failed embed is given up.
 */
using DataManager;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.Cryptography;

namespace ProjectSys {
  // holds a media file (image or audio) within the MPS database
  // plus its associated media name and reference Ids
  public class MediaDataRecord : DataManager.DataRecord
  {
    /// <summary>
    /// Upper bound, 1,048,576 bytes, on how much media is hashed to form a media name, so two
    /// sources sharing their first mebibyte get the same name.
    /// </summary>
    private const int MEDIA_NAME_HASH_MAX_LENGTH = 1024 * 1024;
    /// <summary>
    /// Written right after the base record data; ReadData reads this byte and ignores its value.
    /// </summary>
    private const byte _currentVersion = 1;

    // Serialize
    private string     _mediaName;
    private string     _fileName;
    private byte[]     _mediaData;
    private FileType   _fileType;
    /// <summary>
    /// Holds a byte length rather than a hash; -1 comes from text media or a missing file name, and
    /// 0 means not yet computed.
    /// </summary>
    private int        _checkSum;
    /// <summary>
    /// Entries stay in the list after removal, marked Removed, until CommitReferences drops them.
    /// </summary>
    List<MediaRef>     _refIdList;

    // Not Serialized
    private bool       _modified;
    /// <summary>
    /// Not serialized, so a record read from storage starts at Ready.
    /// </summary>
    private EmbeddingRetryState _embeddingRetryState = EmbeddingRetryState.Ready;

    /// <summary>
    /// New entries are not committed yet, Reused ones were committed or revived by AddReference,
    /// and Removed ones are deleted on the next commit.
    /// </summary>
    private enum MediaRefType { New, Reused, Removed }
    private class MediaRef
    {
      public MediaRef(string id)
      {
        Type = MediaRefType.New;
        Id   = id;
      }

      public MediaRefType Type;
      public string       Id;
    }

    /// <summary>
    /// Ready allows an embed attempt; WaitingForExternalFile means the source file was absent and
    /// later commits try again; Exhausted makes CommitReferences return false without another
    /// attempt.
    /// </summary>
    private enum EmbeddingRetryState
    {
      Ready,
      WaitingForExternalFile,
      Exhausted
    }

    /// <summary>
    /// MpsMediaCacheFolder.CommitReferences compares against this value to pick out media records.
    /// </summary>
    public override int ObjectTypeID => 1034;

    internal bool IsWaitingForExternalFile => _embeddingRetryState == EmbeddingRetryState.WaitingForExternalFile;

    internal bool IsEmbeddingRetryExhausted => _embeddingRetryState == EmbeddingRetryState.Exhausted;

    public string MediaName => _mediaName;

    public int CheckSum => _checkSum;


    // constructor
    public MediaDataRecord() {}

    /// <summary>
    /// The file is not read here; CommitReferences embeds it later. _fileName is not serialized, so
    /// the path only lives in memory.
    /// </summary>
    public MediaDataRecord(string name, string mediaName, string fileName, FileType fileType, string refId) : base(name)
    {
      _mediaName = mediaName;
      _fileName  = fileName;
      _fileType  = fileType;
      _modified  = true;  // forces a commit
      AddReference(refId);
    }

    /// <summary>
    /// The bytes are written to alt stream 0 by SaveBytes during a commit and are never serialized
    /// with the record.
    /// </summary>
    public MediaDataRecord(string name, string mediaName, byte[] mediaData, FileType fileType, string refId) : base(name)
    {
      _mediaName = mediaName;
      _mediaData = mediaData;
      _fileType  = fileType;
      _modified  = true;  // forces a commit
      AddReference(refId);
    }

    // Get the CheckSum from a filename
    public static int GetCheckSum(string fileName)
    {
      // Returns -1 for a missing name and 0 when FileInfo throws, for example for a file that does
      // not exist; otherwise a 2,048-byte file gives 2048.
      if (String.IsNullOrEmpty(fileName))
        return -1;
      try
      {
        System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
        return (int)fileInfo.Length;
      }
      catch
      {
        return 0;
      }
    }

    public static string CreateMediaUid(string mediaName, int checkSum)
    {
      // For checksum 2048 and media name "abc" this gives "2048:abc".
      string mediaUid = (checkSum.ToString() + ":" + mediaName);
      return mediaUid;
    }

    // Obtain a Name for our data  based off the first BlockSize bytes of the file
    public static string CreateMediaNameForData(byte[] data)
    {
      using (MD5 md5 = MD5.Create())
      {
        // Hashes min(1,048,576, length) bytes, so a 10-byte array is hashed whole; the 16-byte MD5
        // becomes a 24-character Base64 string.
        byte[] hash = md5.ComputeHash(data, 0, Math.Min(MEDIA_NAME_HASH_MAX_LENGTH, data.Length));
        string result = Convert.ToBase64String(hash);
        return result;
      }
    }

    // Obtain a Media Name stored in the beginning of an mps studio MPSF media file.
    public static string CreateMediaNameForReader(BinaryReader reader)
    {
      // ReadBytes returns fewer bytes at end of stream, so short media is hashed over what is
      // there and gets the same name as CreateMediaNameForData on the full array.
      return CreateMediaNameForData(reader.ReadBytes(MEDIA_NAME_HASH_MAX_LENGTH));
    }

    public static string CreateMediaNameForFile(string fileName)
    {
      var fileInfo = new FileInfo(fileName);
      using (MD5 md5 = MD5.Create())
      {
        // Maps only the hashed prefix; an empty file is hashed as empty data.
        if (fileInfo.Length == 0)
          return CreateMediaNameForData(new byte[0]);
        // Opens a view only over the hashed prefix, so nothing past the first mebibyte is read;
        // the result equals CreateMediaNameForData for the same bytes.
        using (var mmf = MemoryMappedFile.CreateFromFile(fileName, FileMode.Open, null, 0, MemoryMappedFileAccess.Read))
        using (var viewStream = mmf.CreateViewStream(0, Math.Min(MEDIA_NAME_HASH_MAX_LENGTH, fileInfo.Length), MemoryMappedFileAccess.Read))
        {
          var hash = md5.ComputeHash(viewStream);
          string result = Convert.ToBase64String(hash);
          return result;
        }
      }
    }

    /// <summary>
    /// Same length rule as GetCheckSum, so a file and an array of its contents get equal checksums.
    /// </summary>
    public static int CheckSumForData(byte[] data)
    {
      return data.Length;
    }

    // The Media UId is the CheckSum plus ":" plus Medianame
    public string GetMediaUid()
    {
      // A null media name yields a uid ending in the colon, e.g. "0:".
      return CreateMediaUid(_mediaName ?? "", _checkSum);
    }

    public void ChangeMediaName(string mediaName)
    {
      // The folder's uid index is not re-keyed here; MpsMediaCacheFolder does that itself after
      // renaming.
      _mediaName = mediaName;
    }

    public bool ComputeCheckSum()
    {
      // Computes only while the value is 0, keeping -1 or a length already set; returns true when
      // it is still 0 afterwards, as when the file cannot be read.
      if (_checkSum == 0)
      {
        _checkSum = GetCheckSum(_fileName);
      }
      return (_checkSum == 0);
    }

    public bool AddReference(string refId)
    {
      if (string.IsNullOrEmpty(refId))
        return false;

      if (_refIdList == null)
        _refIdList = new List<MediaRef>();

      // Looks for a Removed entry with this id, compared case-insensitively, and revives it as
      // Reused; an id that is already active does not match and is appended again as New.
      int refIdIdx = FindReference(refId, false);
      if (refIdIdx >= 0)
        _refIdList[refIdIdx].Type = MediaRefType.Reused;
      else
        _refIdList.Add(new MediaRef(refId));

      _modified = true;
      return true;
    }

    public bool RemoveReference(string refId)
    {
      if (_refIdList == null)
        return false;

      // Only active entries match, so removing the same id twice returns false the second time.
      int refIdIdx = FindReference(refId, true);
      if (refIdIdx < 0)
        return false;

      // immediately remove the reference list, but don't adjust the
      // number of references in the current architecture, this will
      // occur on Save.
      _refIdList[refIdIdx].Type = MediaRefType.Removed;
      _modified = true;
      // WriteData skips Removed entries, so this save already leaves the id out while the
      // in-memory list keeps it until commit.
      Save();
      return true;
    }

    public bool RemoveReferenceBranch(string refIdStartsWith)
    {
      if (_refIdList == null)
        return true;

      // find any/all reference Ids which begin with this string
      for (int refIdIdx = 0; refIdIdx < _refIdList.Count; refIdIdx++)
      {
        var refRecord = _refIdList[refIdIdx];
        // Prefix match ignores case; unlike RemoveReference this neither saves nor reports whether
        // anything matched.
        if ((refRecord.Type != MediaRefType.Removed) && (refRecord.Id.StartsWith(refIdStartsWith, StringComparison.OrdinalIgnoreCase)))
        {
          _refIdList[refIdIdx].Type = MediaRefType.Removed;
          _modified = true;
        }
      }

      return true;
    }

    public void ClearAllReferences()
    {
      if (_refIdList != null)
      {
        for (int refIdIdx = 0; refIdIdx < _refIdList.Count; refIdIdx++)
        {
          var refRecord = _refIdList[refIdIdx];
          _refIdList[refIdIdx].Type = MediaRefType.Removed;
        }
        // Lets the next commit run; when the list had entries, that commit drops them all and
        // deletes the record.
        _modified = true;
      }
    }

    // When we finish adding references, use this method to either save
    // the media file, or delete it
    public bool CommitReferences(out MpsMediaCacheManager.CommitResult result)
    {
      result = MpsMediaCacheManager.CommitResult.NoChange;

      // Returns early only when nothing changed, no retry is pending and the list exists; a null
      // list always goes on to Delete.
      if (!_modified && _embeddingRetryState == EmbeddingRetryState.Ready && _refIdList != null)
        return true;
      _modified = false;

      // examine the status and resolve
      bool bResave = false;  // need to resave
      if (_refIdList != null)
      {
        var deadIndeces = new List<int>(_refIdList.Count);
        for (int refIdIdx = 0; refIdIdx < _refIdList.Count; refIdIdx++)
        {
          var refId = _refIdList[refIdIdx];
          MediaRefType type = refId.Type;
          if (type == MediaRefType.New)
          {
            result |= MpsMediaCacheManager.CommitResult.Added;
            refId.Type = MediaRefType.Reused;
            bResave = true;  // need to resave
          }
          else if (type == MediaRefType.Removed)
          {
            result |= MpsMediaCacheManager.CommitResult.Removed;
            deadIndeces.Add(refIdIdx);
            bResave = true;  // need to resave
          }
          else if ((type == MediaRefType.Reused) && (GetAltStream(0) == null))
          {
            // no media data exists for this record, resave it
            bResave = true;
          }
        }

        { // delete the references flagged for removal
          int numRemove = 0; 
          // Indices are ascending and each removal shifts later ones down by one: dead indices 1
          // and 3 become RemoveAt(1) then RemoveAt(2).
          foreach (var removeIdx in deadIndeces)
          {
            _refIdList.RemoveAt(removeIdx - numRemove);
            numRemove++;
          }
        }
      }

      if (bResave || (_refIdList == null))
      {
        if ((_refIdList == null) || (_refIdList.Count <= 0))
        {
          Console.WriteLine("Deleting Object:  ref: '{0}'  Type: {1}  media: '{2}'", Name, _fileType.ToString(), _mediaName);
          // With no live reference left the record deletes itself and returns the Delete result.
          return Delete();
        }

        if (_embeddingRetryState == EmbeddingRetryState.Exhausted)
          return false;

        // A false return leaves the record Exhausted (no file name) or WaitingForExternalFile, and
        // either state keeps the next commit from returning early.
        if (!PrepareEmbeddingAttempt())
          return false;

        // When every embed attempt fails the record is marked Exhausted.
        if (!MaybeEmbedMedia())
          return MarkEmbeddingRetryExhausted();

        // Save goes through MediaWriteRetry with a second delegate that only returns true.
        if (!MediaWriteRetry.Run(
          () => Save(),
          () => true))
        {
          return MarkEmbeddingRetryExhausted();
        }

        // Embedding and saving succeeded, so any earlier wait is cleared.
        _embeddingRetryState = EmbeddingRetryState.Ready;
      }

      // On the no-resave path this still reports false for a record left Exhausted by an earlier
      // commit.
      return _embeddingRetryState != EmbeddingRetryState.Exhausted;
    }

    /// <summary>
    /// Returns true when stream 0 already exists, the media is text or in-memory bytes, or the file
    /// is on disk. A missing file name exhausts retries; an absent file sets WaitingForExternalFile
    /// and clears _modified without exhausting anything.
    /// </summary>
    private bool PrepareEmbeddingAttempt()
    {
      if (GetAltStream(0) != null)
        return true;

      if (_fileType == FileType.Text || _mediaData != null)
      {
        _embeddingRetryState = EmbeddingRetryState.Ready;
        return true;
      }

      if (string.IsNullOrEmpty(_fileName))
        return MarkEmbeddingRetryExhausted();

      if (!File.Exists(_fileName))
      {
        _embeddingRetryState = EmbeddingRetryState.WaitingForExternalFile;
        _modified = false;
        return false;
      }

      _embeddingRetryState = EmbeddingRetryState.Ready;
      return true;
    }

    /// <summary>
    /// Clears _modified too, so only the Exhausted state keeps later commits from returning early.
    /// </summary>
    private bool MarkEmbeddingRetryExhausted()
    {
      _embeddingRetryState = EmbeddingRetryState.Exhausted;
      _modified = false;
      return false;
    }

    // Return the NUMBER of references (non-removed)
    public int GetNumReferences()
    {
      // A null list counts as zero; WriteData writes this count and then exactly the entries
      // counted here, so the two must agree.
      if (_refIdList == null)
        return 0;

      int counter = 0; 
      for (int refIdIdx = 0; refIdIdx < _refIdList.Count; refIdIdx++)
      {
        var refId = _refIdList[refIdIdx];
        if (refId.Type != MediaRefType.Removed)
          counter++;
      }
      return counter;
    }

    public IImage LoadImage(int itemIdx)
    { 
      // Null when no alt stream exists at that index.
      var altStream = GetAltStream(itemIdx);
      if (altStream == null)
        return null;
      return altStream.LoadImage();
    }

    public bool GetEmbeddedObjectInfo(out int location, out int length, out string fileExt)
    {
      return GetEmbeddedObjectInfo(0, out location, out length, out fileExt);
    }

    public bool GetEmbeddedObjectInfo(int itemIdx, out int location, out int length, out string fileExt)
    {
      var altStream = GetAltStream(itemIdx);
      if (altStream == null)
      {
        location = length = 0;
        fileExt = null;
        return false;
      }
      location = altStream.DataLocation;
      length   = altStream.DataLength;
      // Path.GetExtension keeps the leading dot, e.g. ".png"; records built from bytes have no
      // file name and report null.
      fileExt  = String.IsNullOrEmpty(_fileName) ? null : Path.GetExtension(_fileName);
      return true;
    }

    public bool SaveImage(IImage image, int itemIdx)
    {
      if (image == null)
        return false;

      // A negative index appends: with 2 existing streams the image goes to stream 2.
      if (itemIdx < 0)
        itemIdx = AltStreamCount;

      DataWriterDelegate dlgSaveImage = (BinaryWriter writer, object tag) =>
      {
        try
        { 
          // The delegate returns what IImage.SaveImage reports, and any exception while writing
          // becomes false.
          bool isCompressed = image.SaveImage(writer, false);
          return isCompressed;
        }
        catch
        { 
          return false;
        }
      };

      // save the compression state as a basic image
      return SaveSpecificAltStream(itemIdx, dlgSaveImage, null, RecordCompressionEnum.None);
    }

    public bool SaveBytes(byte[] bytes, int itemIdx, DataManager.RecordCompressionEnum compressionType, string extension)
    {
      if (bytes == null)
        return false;

      // The checksum becomes the byte count, as CheckSumForData gives; an unset media name falls
      // back to the record name plus the extension, or just the record name when the extension is
      // null.
      _checkSum = bytes.Length;
      _mediaName = MediaName ?? (Name + extension);

      if (itemIdx < 0)
        itemIdx = AltStreamCount;

      DataWriterDelegate dlgSaveImage = (BinaryWriter writer, object tag) =>
      {
        try
        {
          writer.Write(bytes);
          return true;
        }
        catch
        {
          return false;
        }
      };

      // save the compression state as a basic image
      return SaveSpecificAltStream(itemIdx, dlgSaveImage, null, compressionType);
    }

    public bool SaveFile(string fileName)
    {
      bool done = false;

      if (FileExtensionManager.IsFileType(FileType.Image, fileName))
      {
        IImage surface = null;
        try
        {
          // open the file and save the results
          surface = ImageFactory.LoadFromFile(fileName);
          if (surface == null)
            return false;

          int imageWidth  = surface.Width;
          int imageHeight = surface.Height;
          int iNumFrames  = surface.NumFrames;

          // A single frame, bitmap or metafile, is saved straight from the file into stream 0,
          // compressed with ZipLib only for metafiles.
          if (iNumFrames == 1)
          {
            // single image (bitmap or metafile)
            done = SaveSpecificAltStream(0, fileName, surface.IsMetaFile ? RecordCompressionEnum.ZipLib : RecordCompressionEnum.None);
          }
          else
          {
            // multi image frame
            for (int iFrame = 0; iFrame < iNumFrames; iFrame++)
            {
              // set frame
              if (iFrame != 0)
                surface.SetImageFrame(iFrame);

              SymbolImageType? imageType;
              // Each frame is written by the image through SaveToDataManager, and one failing
              // frame makes the whole save return false.
              if (surface.SaveToDataManager(this, iFrame, out imageType) == false)
                return false;

              done = true;
            }
          }
          return done;
        }
        catch
        {
          return false;
        }
        finally
        {
          // Disposes the loaded image on every return path, including the early returns inside the
          // frame loop.
          if (surface != null)
            surface.Dispose();
        }
      }

      try
      {
        // Files that are not images are stored as raw file bytes in stream 0 with ZipLib
        // compression.
        done = SaveSpecificAltStream(0, fileName, RecordCompressionEnum.ZipLib);
        return done;
      }
      catch
      {
        return false;
      }
    }

    public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
    {
      MediaDataRecord mediaRecord = srcRecord as MediaDataRecord;
      if (mediaRecord == null)
        return false;
      // Base data is copied first; _mediaData, _modified and the retry state are left as they are
      // on this record.
      if (!base.CopyOrClone(mediaRecord, bCopy))
        return false;

      // copy data
      _mediaName = mediaRecord._mediaName;
      _fileName  = mediaRecord._fileName;
      _fileType  = mediaRecord._fileType;
      _checkSum  = mediaRecord._checkSum;
      // References are copied only for a copy, and each MediaRef is duplicated so the copies
      // change independently.
      if (bCopy)
      {
        if (mediaRecord._refIdList != null)
          _refIdList = mediaRecord._refIdList.Select(r => new MediaRef(r.Id) { Type = r.Type }).ToList();
      }

      return true;
    }

    public override bool ReadData(BinaryReader reader)
    {
      // Must read in the order WriteData writes: version byte, media name, file type, checksum,
      // reference count, then ids.
      if (!base.ReadData(reader))
        return false;

      // version
      reader.ReadByte();

      // media name
      _mediaName = reader.ReadString();
      _fileType  = (FileType)reader.ReadInt32();
      _checkSum  = reader.ReadInt32();

      int numRefIds = reader.ReadInt32();
      // A count of zero or less leaves the list as it was, null on a fresh record, which sends the
      // next commit down the delete path.
      if (numRefIds > 0)
      {
        _refIdList = new List<MediaRef>();
        for (int refIdIdx = 0; refIdIdx < numRefIds; refIdIdx++)
          _refIdList.Add(new MediaRef(reader.ReadString()));
      }

      return true;
    }

    public override bool WriteData(BinaryWriter writer)
    {
      if (!base.WriteData(writer))
        return false;

      // version
      writer.Write(_currentVersion);

      // media name
      writer.Write(_mediaName);
      writer.Write((Int32)_fileType);
      writer.Write(_checkSum);

      // Removed entries are left out of both the count and the loop, so a pending removal is
      // already absent from the stored data.
      int numRefIds = GetNumReferences();
      writer.Write(numRefIds);
      if (numRefIds > 0)
      {
        foreach (var refId in _refIdList)
        {
          if (refId.Type != MediaRefType.Removed)
            writer.Write(refId.Id);
        }
      }

      return true;
    }

    /// <summary>
    /// Returns the first index whose id matches case-insensitively and whose state fits isActive:
    /// true checks only non-removed entries, false only Removed ones; -1 when nothing matches or
    /// the list is null.
    /// </summary>
    private int FindReference(string refId, bool isActive)
    {
      if (_refIdList != null)
      {
        for (int refIdIdx = 0; refIdIdx < _refIdList.Count; refIdIdx++)
        {
          var altRef = _refIdList[refIdIdx];
          if (((altRef.Type != MediaRefType.Removed) == isActive) && (String.Equals(refId, altRef.Id, StringComparison.OrdinalIgnoreCase)))
            return refIdIdx;
        }
      }
      return -1;
    }

    private bool MaybeEmbedMedia()
    {
      // An existing stream 0 counts as already embedded, so nothing is rewritten.
      if (GetAltStream(0) != null)
        return true;

      Console.WriteLine("Embedding Object:  ref: '{0}'  Type: {1}  media: '{2}'", Name, _fileType.ToString(), _mediaName);

      // ResetPartialEmbed, the second delegate, strips any streams a failed EmbedMediaOnce left
      // behind.
      return MediaWriteRetry.Run(
        () => EmbedMediaOnce(),
        () => ResetPartialEmbed());
    }

    private bool EmbedMediaOnce()
    {
      bool success = false;

      if (_fileType == FileType.Text)
      {
        // Text media gets checksum -1, and the language manager builds its streams from the media
        // name.
        _checkSum = -1;
        success = LWDataManager.LanguageManager.AddImageStreamsToRecord(_mediaName, this);
      }
      else if (_mediaData != null)
      {
        success = SaveBytes(_mediaData, 0, RecordCompressionEnum.None, null);
      }
      else
      {
        // The checksum is read from the file again at embed time, so it reflects the file's
        // current length.
        _checkSum = GetCheckSum(_fileName);
        success = SaveFile(_fileName);
      }
      return success;
    }

    private bool ResetPartialEmbed()
    {
      bool success = true;
      // Removes from the last index down so each removal leaves the indices still to visit
      // unchanged; success needs every removal to succeed and no stream to remain.
      for (int altStreamIdx = AltStreamCount - 1; altStreamIdx >= 0; altStreamIdx--)
      {
        if (!RemoveAltStream(altStreamIdx))
          success = false;
      }
      return success && AltStreamCount == 0;
    }
  }   // MediaDataRecord
}
