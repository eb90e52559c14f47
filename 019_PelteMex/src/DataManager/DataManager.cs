/*
 * DataManager.cs
 * 
 * Generic VFat File Storage Class.
 */

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Common.NetStandard;
using Microsoft.Extensions.Logging;

namespace DataManager;


/// <summary>
/// Stores variable-length records in one file. The file is a file header followed by blocks that
/// each start with a 50-byte record header, and each block is either in use by a record or free.
/// Free blocks are kept in a size-sorted list and reused, split or merged, and loaded records are
/// kept by UID. Derived managers can supply their own header type, record types and root folder
/// through the virtual factory methods.
/// </summary>
public abstract class DataManager : IDisposable
    {
    /// <summary>
    /// Smallest leftover, in bytes, that BlockAlloc splits off a larger free block as a new free
    /// block; a smaller leftover stays inside the allocated block. A 300-byte free block and a
    /// 200-byte request leave a 100-byte block that is split off; with a 250-byte request the
    /// 50-byte rest is not.
    /// </summary>
    private const int MinFreeRecordSalvage = 66;

    // Member Variables
    //
    private DataFolder?                             _rootFolder;
    /// <summary>
    /// Read at offset 0 on load and written there for a new file; it supplies NextRecordUID for new
    /// records and is reset on Close.
    /// </summary>
    private readonly VFatFileHeader                 _fileHeader;
    /// <summary>
    /// Free blocks of the open file, kept sorted by ascending _recordSize through
    /// AddFreeRecordToList, because BlockAlloc binary-searches it by size. Entries carry only type,
    /// location and size.
    /// </summary>
    private readonly List<VFatRecord>               _freeRecords;
    private string                                  _fullPath = null!;
    private bool                                    _isOpen;
    private bool                                    _isDisposed;
    /// <summary>
    /// Set by Open(Stream) and ReopenCompacted, cleared by Close and CloseFile; the reader and
    /// writer wrap it and share its position, so each read or write path seeks first.
    /// </summary>
    protected Stream?                               _fileStream;
    protected BinaryReader?                         _fileReader;
    protected BinaryWriter?                         _fileWriter;
    protected FileAccess                            _fileAccess;
    /// <summary>
    /// Scratch stream shared by record loading, saving and CopyBlock. Its raw array is used
    /// directly through GetBuffer, so data in it is only good until the next of those calls.
    /// CopyBlock copies in chunks of its capacity, which starts at 256 KB.
    /// </summary>
    private readonly MemoryStream                   _memStream;
    private readonly BinaryReader                   _memReader;
    private readonly BinaryWriter                   _memWriter;
    /// <summary>
    /// Output buffer for SharpZipLib deflation, allocated on first use and kept for later saves.
    /// </summary>
    private byte[]?                                 _zipBuffer;
    /// <summary>
    /// Loaded and saved records by UID; being sorted, it makes ResolveRecords walk them in
    /// ascending UID order.
    /// </summary>
    private readonly SortedDictionary<int, DataRecord> _recordDictionary;
    // The headers the last CompactFile(toFileName) wrote, each with the place it had in this file.
    private readonly List<(int OldLoc, VFatRecord Header)> _compactedHeaders = [];
    protected readonly ILogger                      _logger;

    // Constructor
    //
    public DataManager(ILogger logger)
        {
        _logger         = logger;
        // CreateFileHeader is virtual and called here, so an override runs before a derived
        // constructor body and cannot depend on fields that body sets.
        _fileHeader     = CreateFileHeader();
        _freeRecords    = new List<VFatRecord>();
        _memStream      = new MemoryStream(256 * 1024);
        _memReader      = new BinaryReader(_memStream, Encoding.Unicode);
        _memWriter      = new BinaryWriter(_memStream, Encoding.Unicode);
        _recordDictionary = [];
        }

    /// <summary>
    /// Lets a derived manager use its own header type; the default is a plain VFatFileHeader.
    /// </summary>
    protected virtual VFatFileHeader CreateFileHeader()
        {
        return new VFatFileHeader();
        }

    /// <summary>
    /// Called by LoadFile for object type IDs that DefaultCreateRecord does not know; returning
    /// null makes the block count as an unknown type and be skipped.
    /// </summary>
    protected virtual DataRecord? CreateRecord(int objectType) => null;

    /// <summary>
    /// Builds the root folder for a new file and for the first root record found on load; LoadFile
    /// only adopts it as root when its RecordType is RootFolder.
    /// </summary>
    protected virtual DataFolder CreateRootFolder(DataManager manager) => new DataRootFolder(manager);

    /// <summary>
    /// Default root folder, named "Root" and bound to its manager; it reports the RootFolder record
    /// and object types that LoadFile and ResolveRecords look for.
    /// </summary>
    private sealed class DataRootFolder : DataFolder
        {
        private readonly DataManager _dataManager;

        public DataRootFolder(DataManager dataManager) : base("Root")
            {
            _dataManager = dataManager;
            }

        public override DataManager         DataManager   { get { return _dataManager; } }
        public override DataRecordType      RecordType    { get { return DataRecordType.RootFolder; } }
        public override int                 ObjectTypeID  { get { return (int)DataObjectType.RootFolder; } }
        }


    // Operations
    //
    public System.IDisposable?  AcquireWriteLock()                      => new SyncAutoLock(this);

    /// <summary>
    /// Read-only open with load validation on and all record types loaded; the file must already
    /// exist.
    /// </summary>
    public void  OpenReadOnly(string fileName)                          => Open(fileName, FileAccess.Read, true, null);

    /// <summary>
    /// Resolves the full path, opens a FileStream and hands it to Open(Stream). Read access needs
    /// an existing file and lets others read and write it. ReadWrite creates a missing file, writes
    /// through to disk and lets others write only when share is true. A non-null typesToLoad limits
    /// which object type IDs become records.
    /// </summary>
    public void  Open(string fileName, FileAccess fileAccess = FileAccess.ReadWrite, bool validateLoad = true, int[] ?typesToLoad = null, bool share = false)
        {
        if (_isOpen)                        // make sure not already open
            throw new InvalidOperationException("DataManager is already open.");
        
        _fullPath = Path.GetFullPath(fileName);
        bool exists = File.Exists(_fullPath);
        // A read-only open needs an existing file; the check runs before any stream is created.
        if (fileAccess == System.IO.FileAccess.Read && !exists)
            throw new FileNotFoundException($"File does not exist: '{fileName}'.");
        // Any other access, such as Write alone, is rejected by the switch before a stream exists.
        FileStream  stm = (fileAccess switch
            {
            System.IO.FileAccess.Read      => new FileStream(_fullPath, FileMode.Open,         fileAccess, FileShare.ReadWrite, 4096, FileOptions.None),
            System.IO.FileAccess.ReadWrite => new FileStream(_fullPath, FileMode.OpenOrCreate, fileAccess, share ? FileShare.ReadWrite : FileShare.Read, 4096, FileOptions.WriteThrough),
            _                       => throw new ArgumentException($"Unsupported file access mode ${fileAccess}", nameof(fileAccess))
            });
        // If loading throws, the stream made here is disposed before the error is passed on, so no
        // handle to the file stays open.
        try
            {
            Open(stm, fileAccess, validateLoad, typesToLoad, exists);
            }
        catch(Exception)
            {
            stm.Dispose();
            throw;
            }
        }


    /// <summary>
    /// Binds the stream, then either loads an existing file or lays out a new one as a file header
    /// followed by a saved root folder. exists comes from the caller, not from the stream's length.
    /// </summary>
    protected virtual void Open(Stream fileStream, FileAccess fileAccess, bool validateLoad, int[]? typesToLoad, bool exists)
        {
        // sanity checks
        //
        if (_isOpen)                        // make sure not already open
            throw new InvalidOperationException("DataManager is already open.");
        if (_fileStream != null)          // make sure not already open
            throw new InvalidOperationException("FileStream is already set. Close before reopening.");
        if (_fileReader != null)            // make sure not already open
            throw new InvalidOperationException("FileReader is already set. Close before reopening.");
        if (_fileWriter != null)          // make sure not already open
            throw new InvalidOperationException("FileWriter is already set. Close before reopening.");

        // Kept for the later write paths, each of which returns false or does nothing when it is
        // Read.
        _fileAccess = fileAccess;
        _fileStream = fileStream;
        try
            {
            _fileReader = new BinaryReader(_fileStream, Encoding.Unicode);
            if (_fileAccess != System.IO.FileAccess.Read)
                _fileWriter = new BinaryWriter(_fileStream, Encoding.Unicode);
            if (exists)
                LoadFile(validateLoad, typesToLoad);
            else
                {
                // Open(string) already rejects this case; the check keeps a direct caller of this
                // overload from laying out a file that has no writer.
                if (_fileAccess == FileAccess.Read)
                    throw new ArgumentException("Cannot open a non-existent file as read-only");
                // write file header
                if (!_fileHeader.WriteData(_fileWriter))
                    throw new FileWriteException("Failed to write file header to file.");
                // create root folder
                _rootFolder = CreateRootFolder(this);
                // The root folder must be saved and flushed for the new file to be loadable later,
                // since LoadFile throws on a file without a root folder record.
                _rootFolder.Save();
                Flush();
                }
            // Set only after a successful load or creation, so GetUnusedSpace, GetUnusedPercent
            // and CompactFile treat a half-loaded file as not open.
            _isOpen = true;
            }
        catch
            {
            // Close releases the reader, writer and stream and clears any records loaded so far,
            // so a failed open leaves the manager ready for another Open.
            Close();
            throw;
            }
        }

    /// <summary>
    /// Can be called when nothing is open, because each step checks for null or clears collections.
    /// The stream is flushed only when present, since Flush throws without one.
    /// </summary>
    public virtual void Close()
        {
        if (_fileStream != null)
            {
            Flush();
            _fileStream.Dispose();
            _fileStream = null;
            }
        _fileReader?.Dispose();
        _fileReader = null;
        _fileWriter?.Dispose();
        _fileWriter = null;
        // Dropping records, free list and root folder and resetting the header means nothing from
        // this file carries into the next Open.
        _recordDictionary.Clear();
        _freeRecords.Clear();
        _rootFolder = null;
        _fileHeader.Reset();
        _isOpen = false;
        }

    #region IDisposable Support
    /// <summary>
    /// Runs once; a later call does nothing. The scratch stream and its reader and writer live
    /// across Close and Open and are released only here.
    /// </summary>
    protected virtual void  Dispose(bool disposing)
        {
        if (!_isDisposed)
            {
            // dispose of managed objects;
            if (disposing)
                {
                Close();
                _memStream.Dispose();
                _memReader.Dispose();
                _memWriter.Dispose();
                }

            // note that this object is now disposed
            _isDisposed = true;
            }
        }
    public void              Dispose()
        {
        Dispose(true);
        GC.SuppressFinalize(this);
        }
    #endregion

    #region File Management
    /// <summary>
    /// Sum of the sizes of all free blocks, headers included, or 0 when no file is open.
    /// </summary>
    public int              GetUnusedSpace()
        {
        if (!_isOpen)
            return 0;
        int unusedBytes = 0;
        foreach (var freeRec in _freeRecords)
            unusedBytes += freeRec._recordSize;
        return unusedBytes;
        }
    /// <summary>
    /// Free space as a percentage of the file length; 2048 free bytes in an 8192-byte file give 25.
    /// </summary>
    public float            GetUnusedPercent()
        {
        if (!_isOpen || _fileStream == null)
            return 0f;
        return (100f * ((float)GetUnusedSpace()/(float)_fileStream.Length));
        }

    /// <summary>
    /// Closes the file but keeps the records open, so that the file can be replaced by the copy
    /// CompactFile(toFileName) wrote and reopened with ReopenCompacted.
    /// </summary>
    public void             CloseFile()
        {
        // Flushed while the stream still exists, since Flush throws once it is gone; unlike Close,
        // this keeps _isOpen, the records and the free list.
        Flush();
        _fileReader?.Dispose();
        _fileReader = null;
        _fileWriter?.Dispose();
        _fileWriter = null;
        _fileStream?.Dispose();
        _fileStream = null;
        }

    /// <summary>
    /// Reopens the file, now the compacted copy, after CloseFile: each open record takes the place
    /// and size it has in the copy, which has no free space.
    /// </summary>
    public void             ReopenCompacted()
        {
        // Always reopens for read and write with others allowed only to read, whatever access the
        // file was first opened with.
        _fileStream = new FileStream(_fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.WriteThrough);
        _fileReader = new BinaryReader(_fileStream, Encoding.Unicode);
        _fileWriter = new BinaryWriter(_fileStream, Encoding.Unicode);
        // Only records whose UID is still loaded and whose location is still the one they had when
        // CompactFile(toFileName) ran get their new header; any other record keeps its current
        // header.
        foreach (var (oldLoc, header) in _compactedHeaders)
            if (_recordDictionary.TryGetValue(header._recordUID, out var record) && record.RecordLocation == oldLoc)
                record.InternalSetHeaderOnLoad(header);
        // The moved headers are applied once; the free list is emptied because the compacted copy
        // has no free blocks.
        _compactedHeaders.Clear();
        _freeRecords.Clear();
        }

    #endregion

    #region Records API
    /// <summary>
    /// Lookup among loaded and saved records by UID; null when the UID is absent.
    /// </summary>
    public DataRecord?      GetRecord(int recordUID)        { return _recordDictionary.TryGetValue(recordUID, out var record) ? record : null; }
    /// <summary>
    /// Path lookup starts at the root folder and gives null when no root folder is set.
    /// </summary>
    public DataRecord?      GetRecord(string recordPath)    { return _rootFolder?.GetRecordRelative(recordPath); }

    #endregion

    #region Compact File
    /// <summary>
    /// Compacts into a temporary file, then replaces this file with it. The manager is closed in
    /// between, so every record and folder held before the call is dropped. With reOpen set and the
    /// file open beforehand, it is loaded again with the same access mode and default options.
    /// </summary>
    public bool             CompactFile(bool reOpen)
        {
        string fileName     = FullPath;
        string tempFilePath = Path.GetTempFileName();
        FileAccess fileAccess = _fileAccess;
        bool isOpen         = IsOpen;
        // On failure nothing has been closed or replaced, and the open file is left as it was.
        if (!CompactFile(tempFilePath))
            return false;
        // Close comes before the delete because this manager holds the file open.
        Close();
        File.Delete(fileName);
        File.Copy(tempFilePath, fileName);
        File.Delete(tempFilePath);
        if (isOpen && reOpen)
            Open(fileName, fileAccess);
        return true;
        }

    /// <summary>
    /// Writes a copy of the open file with free blocks left out and each used block trimmed to its
    /// 50-byte header plus its data. Each written header is also kept with its old location in
    /// _compactedHeaders for ReopenCompacted. Returns false if the file is not open or any step
    /// fails.
    /// </summary>
    public  bool            CompactFile(string toFileName)
        {
        if (!_isOpen)
            return false;
        // Headers from an earlier compaction are dropped, so only this run's moves are applied
        // later.
        _compactedHeaders.Clear();

        try
            {
            // open the destination file
            using FileStream outStream = new FileStream(toFileName, FileMode.Create, FileAccess.ReadWrite);
            using var outWriter = new BinaryWriter(outStream, Encoding.Unicode);
            {
            // read the file header
            bool    failed      = true;
            // Rereads the file header from offset 0 and copies it to the output; the blocks are
            // then copied from the offsets after it.
            if (Seek(0) && _fileHeader.ReadData(_fileReader) && _fileHeader.WriteData(outWriter))
                {
                failed  = false;
                // Two cursors: curInPos steps by each input block's full size, while curOutPos
                // advances only by the trimmed size of blocks that are kept.
                int curInPos    = (int)_fileStream.Position;
                int curOutPos   = (int)outStream.Position;
                int endInPos    = (int)_fileStream.Length;
                var curVFatRec  = new VFatRecord();
                // copy all the file records
                while (curInPos < endInPos)
                    {
                    // read input record
                    if (!Seek(curInPos) || !curVFatRec.ReadData(_fileReader))
                        {
                        _logger.LogError("CompactFile(1) reading record at {CurPos}", curInPos);
                        if (!RecoverFromLoadError(ref curInPos))
                            {
                            failed = true;
                            break;
                            }
                        }
                    int inRecSize   = curVFatRec._recordSize;
                    // A size of zero would never advance the loop, and a size past the end would
                    // run off the file, so either one ends the copy as failed.
                    if (inRecSize <= 0 || inRecSize > endInPos - curInPos)
                        {
                        _logger.LogError("CompactFile(3) invalid record size {RecordSize} at {CurPos}", inRecSize, curInPos);
                        failed = true;
                        break;
                        }
                    // Skip any free records
                    if (curVFatRec._type != VFatBlockType.FreeBlock)
                        {
                        // Trimmed size: a 300-byte block at input offset 1000 holding 180 data
                        // bytes is written at curOutPos as 230 bytes. curOutPos then advances by
                        // 230 while curInPos advances by 300.
                        curVFatRec._recordSize  = 50 + curVFatRec._dataSize;
                        // A separate copy gets the output location and is stored with the input
                        // offset, so ReopenCompacted can find the record by where it was.
                        var moved = curVFatRec.NewCopyOrClone(true);
                        moved._recordLoc = curOutPos;
                        _compactedHeaders.Add((curInPos, moved));
                        try
                            {
                            curVFatRec.WriteData(outWriter);
                            }
                        catch (Exception ex)
                            {
                            _logger.LogWarning(ex, "CompactFile: writing record header at {CurOutPos}", curOutPos);
                            }
                        // copy the current data
                        if (!CopyBlock(_fileStream, curInPos + 50, curVFatRec._dataSize, outStream, curOutPos + 50))
                            {
                            _logger.LogError("CompactFile(2) copying record data at {CurPos}", curInPos);
                            failed = true;
                            break;
                            }
                        curOutPos       += curVFatRec._recordSize;
                        }

                    // The input cursor advances by the untrimmed size for free and used blocks
                    // alike.
                    curInPos        += inRecSize;
                    }
                }

            // close files
            outStream.Flush();
            // The copy is flushed and closed before a failed one is deleted.
            outStream.Close();
            outWriter.Close();
            // if failed, delete the file that we created
            if (failed)
                File.Delete(toFileName);
            return !failed;
            }
            }
        catch (Exception ex)
            {
            _logger.LogWarning(ex, "CompactFile failed.", []);
            return false;
            }
        }
    #endregion

    #region Member Properties
    public bool             IsOpen                          { get { return _isOpen; } }
    public string           FullPath                        { get { return _fullPath; } }
    public DataFolder?      RootFolder                      { set { _rootFolder = value; } get { return _rootFolder; } }
    public virtual DataFolder? DefaultFolder                { get { return _rootFolder; } }
    #endregion

    #region Record Counter
    /// <summary>
    /// Skipped in read-only mode, where there is no writer; otherwise the header updates its
    /// counter through the file writer.
    /// </summary>
    private void            IncrementRecordCounter()
        {
        if (_fileAccess == FileAccess.Read)
            return;
        _fileHeader.IncrementRecordCounter(_fileWriter, 0);
        }

    #endregion

    #region Internal Methods
    // reading and writing a record
    internal bool           InternalLoadRecord(VFatRecord vfatRec, DataRecord record, DataReaderDelegate? reader, object? tag)
        {
        // read the record data
        bool    success     = true;
        // Reads one record's data block into the scratch stream, decompressing it if needed, then
        // lets the reader delegate or the record parse it from offset 0. Returns false on bad
        // lengths, short reads or any exception.
        try
            {
            // sanity test
            if (vfatRec == null || record == null)
                return false;

            // _dataSize counts every byte after the header, so for a compressed record it includes
            // the 4-byte uncompressed length read next.
            int         inLen           = vfatRec._dataSize;
            if (!Seek(vfatRec.DataLocation))
                return false;
            int actual  = 0;
            int uncompLen = 0;
            // if this is a compressed record, then read the uncompressed length
            if (vfatRec.IsCompressed)
                {
                // A stored length of 0 marks data the save path wrote raw because compression did
                // not shrink it; such records take the raw branch below. For example, 1000 bytes
                // stored raw have _dataSize 1004, and inLen here becomes 1000.
                uncompLen   = _fileReader.ReadInt32();
                inLen       -= 4;
                }
            // Rejects a header that asks for a negative count or for more bytes than remain after
            // the current position.
            if (inLen < 0 || inLen > _fileStream.Length - _fileStream.Position)
                {
                _logger.LogError("InternalLoadRecord: Invalid data length {Length} for VFat record {RecordUID} at {RecordLoc}.", inLen, vfatRec._recordUID, vfatRec._recordLoc);
                return false;
                }

            // uncompress the data in a memory stream
            if (vfatRec.IsCompressed && uncompLen > 0)
                {
                // From here inLen is the expected decompressed length checked after inflation, and
                // compPadSize is the number of compressed bytes on disk.
                int compPadSize = inLen;
                inLen = uncompLen;
                // Sizing the scratch stream first makes its buffer large enough to receive all
                // uncompLen bytes through GetBuffer.
                _memStream.SetLength(uncompLen);
                // using uncompressed buffer
                if (vfatRec.IsCompressedUsingDotNet)
                    {
                    // using .Net class
                    actual = DeflateVFatRec(uncompLen);
                    }
                else if (vfatRec.IsCompressedUsingZipLib)
                    {
                    // using SharpZipLib class
                    var inflater = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater();
                    // The SharpZipLib path reads the whole compressed block into a new array
                    // first, then inflates straight into the scratch buffer.
                    var inBuffer = new byte[compPadSize];
                    _fileStream.ReadExactly(inBuffer);
                    inflater.SetInput(inBuffer);

                    byte[]  memBuffer   = _memStream.GetBuffer();
                    actual      = 0;
                    // Stops when the inflater reports no progress or the expected length is
                    // reached; an inflater not yet finished at that point gets one zero-length
                    // Inflate call before the loop ends.
                    while(!inflater.IsFinished)
                        {
                        int     ret = inflater.Inflate(memBuffer, actual, uncompLen - actual);
                        if (ret == 0)
                            break;
                        actual      += ret;
                        if (actual == uncompLen)
                            {
                            if (inflater.IsFinished)
                                break;
                            else
                                inflater.Inflate(memBuffer, 0, 0);
                            break;
                            }
                        }
                    }
                }
            // otherwise, read the uncompressed data into a memory stream
            else
                {
                // Raw data is read with a single Read call; a shorter read is caught by the length
                // check below.
                _memStream.SetLength(inLen);
                actual = _fileStream.Read(_memStream.GetBuffer(), 0, inLen);
                }

            // For compressed data this compares against the uncompressed length, so a truncated
            // stream fails the load.
            if (actual != inLen)
                {
                _logger.LogError("InternalLoadRecord: Read length mismatch reading VFat record. Expected {Expected} bytes, got {Read} bytes. {RecordUID} at {RecordLoc}.", inLen, actual, vfatRec._recordUID, vfatRec._recordLoc);
                return false;
                }

            // read the data from the memory stream
            _memStream.Seek(0, SeekOrigin.Begin);
            // A given delegate replaces the record's own parsing; InternalExportRecord uses this
            // to copy the bytes to a file.
            success = (reader != null ? reader(_memReader, tag) : record.ReadData(_memReader));
            // Emptied afterwards so the next use of the scratch stream starts from zero length.
            _memStream.SetLength(0);
            }
        catch (Exception ex)
            {
            _logger.LogError(ex, "Error Attempting To Read VFat Record.", []);
            success = false;
            }
        return success;
        }


    /// <summary>
    /// Inflates with the .NET DeflateStream from the current file position into the scratch buffer
    /// and returns the byte count produced. Reads repeat because one Read may return fewer bytes
    /// than asked, stopping at the target length or when a read returns 0. leaveOpen is true, so
    /// closing the DeflateStream leaves the file stream open.
    /// </summary>
    private int DeflateVFatRec(int uncompressedLen)
        {
        int actual = 0, total = 0;
        var decompress = new DeflateStream(_fileStream, CompressionMode.Decompress, true);
        do
            {
            actual = decompress.Read(_memStream.GetBuffer(), total, uncompressedLen - total);
            total += actual;
            }
        while (actual > 0 && total < uncompressedLen);

        decompress.Close();
        return total;
        }

    // saving record
    internal bool           InternalSaveRecordHeader(VFatRecord vfatRec)
        {      
        // Writes one header at the record's location and flushes; returns false in read-only mode,
        // on a failed seek or when writing throws.
        if (_fileAccess == FileAccess.Read)
            return false;
        if (!SeekRecordHeader(vfatRec))
            return false;
        try
            {
            vfatRec.WriteData(_fileWriter);
            Flush();
            return true;
            }
        catch (Exception ex)
            {
            _logger.LogError(ex, "InternalSaveRecordHeader: Error writing record header for {RecordUID} at {RecordLoc} of {RecordSize} bytes.", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
            return false;
            }   
        }

    /// <summary>
    /// Serialises the record into the scratch stream, optionally compresses it, gets a block
    /// through MaybeAllocRec and writes the data after the header. A record that receives its UID
    /// here is also counted in the file header and added to the dictionary. Returns false in
    /// read-only mode or when serialising or allocating fails.
    /// </summary>
    internal bool           InternalSaveRecord(VFatRecord vfatRec, DataRecord record, DataWriterDelegate? writer, object? tag)
        {
        // save the record data portion
        if (_fileHeader == null || vfatRec == null || record == null || _fileAccess == FileAccess.Read)
            return false;
        bool    success     = true;
        // get ready for writing data
        _memStream.SetLength(0);
        // Create a stream to store the compressed bytes.
        using var outStream = new MemoryStream();
        // write the record data
        _memStream.Seek(0, SeekOrigin.Begin);
        if (writer != null)
            {
            if (!writer(_memWriter, tag))
                {
                _logger.LogError("InternalSaveRecord: DataWriterDelegate failed for {RecordUID} at {RecordLoc} of {RecordSize} bytes.", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
                return false;
                }
            }
        else if (!record.WriteData(_memWriter))
            {
            _logger.LogError("InternalSaveRecord: DataRecord.WriteData failed for {RecordUID} at {RecordLoc} of {RecordSize} bytes.", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
            return false;
            }

        // outLen is the number of bytes that go to the file, and dataLen becomes the 4-byte prefix
        // stored before them when the record is compressed.
        int outLen          = (int)_memStream.Length;
        int dataLen         = (int)_memStream.Length;
        MemoryStream dataStream   = _memStream;

        // is this a compressed record?
        if (vfatRec.IsCompressed)
            {
            // The DeflateStream is closed before outStream is measured, so all compressed bytes
            // have reached it.
            if (vfatRec.IsCompressedUsingDotNet)
                {
                using var zip1 = new DeflateStream(outStream, CompressionMode.Compress, true); 
                _memStream.WriteTo(zip1);
                zip1.Close();
                }
            else if (vfatRec.IsCompressedUsingZipLib)
                {
                // Level-6 deflation: Finish marks the input complete, and the loop drains the
                // deflater through the 64 KB buffer until it reports finished.
                _zipBuffer ??= new byte[65535];
                var deflater = new ICSharpCode.SharpZipLib.Zip.Compression.Deflater();
                deflater.SetLevel(6);
                deflater.SetInput(_memStream.ToArray());
                deflater.Finish();
                while(!deflater.IsFinished)
                    {
                    int amountRead = deflater.Deflate(_zipBuffer, 0, _zipBuffer.Length);
                    outStream.Write(_zipBuffer, 0, amountRead);
                    }
                }
            // The compressed form is kept only if strictly smaller. 1000 bytes deflating to 400
            // are stored as prefix 1000 plus 400 bytes, with outLen 404. 1000 bytes deflating to
            // 1000 or more are stored raw with prefix 0 and outLen 1004.
            if (outStream.Length < _memStream.Length)
                {
                dataStream   = outStream;
                outLen      = (int)outStream.Length;
                }
            else
                dataLen      = 0;    // zero length indicates uncompressed
            outLen      += 4;   // add 4 bytes for the uncompressed length
            }

        // If this is a new record, set the records UID,
        // then save the record header
        bool    newRecord       = false;
        // On its reallocation path MaybeAllocRec seeks to the data area itself; otherwise the
        // stream is left where the header write ended, and the prefix and data below are written
        // from there.
        if (!MaybeAllocRec(this, vfatRec, outLen, out newRecord))
            return false;
        if (vfatRec.IsCompressed)
            _fileWriter.Write(dataLen); // write the uncompressed data length

        // copy the data to the file stream
        dataStream.WriteTo(_fileStream);
        // Counting and registering happen after the data is written, and only for a record that
        // received its UID in this call.
        if (newRecord)
            {
            IncrementRecordCounter();
            _recordDictionary.Add(vfatRec._recordUID, record);
            }
        Flush();

        return success;
        }


    /// <summary>
    /// Stores the contents of a file on disk as the record's data without compressing them. The
    /// file length becomes the data size, and CopyBlock copies the bytes from offset 0 to the
    /// record's data location.
    /// </summary>
    internal bool           InternalSaveRecord(VFatRecord vfatRec, DataRecord record, string fileName)
        {
        if (vfatRec == null || record == null || string.IsNullOrEmpty(fileName))
            return false;
        if (_fileAccess == FileAccess.Read)
            return false;
        // get ready for compressing of uncompressed data
        FileStream? inStream = null;
        bool newRecord  = false;
        bool success    = false;
        try
            {
            // Opened for sequential reading with read sharing; any exception up to the copy is
            // logged and returns false, and the finally disposes the input stream.
            inStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.SequentialScan);
            int inLen = (int)inStream.Length;

            // data is stored uncompressed on add
            vfatRec._flags  &= ~(VFatRecord.Flags)0xFF;

            // If this is a new record, set the records UID,
            // then save the record header
            if (!MaybeAllocRec(this, vfatRec, inLen, out newRecord))
                return false;

            // copy the data to the output stream
            int offset  = vfatRec.DataLocation;
            // The data location is read from the header after MaybeAllocRec, so a moved record is
            // written at its new place.
            success     = CopyBlock(inStream, 0, inLen, _fileStream, offset);
            }
        catch (Exception ex)
            {
            _logger.LogWarning(ex, "InternalSaveRecord: Could not open file {FileName} for reading.", fileName);
            return false;
            }
        finally
            {
            inStream?.Dispose();
            }

        // As in the other save path, a record that got its UID here is counted and registered.
        if (newRecord)
            {
            IncrementRecordCounter();
            _recordDictionary.Add(vfatRec._recordUID, record);
            }
        Flush();

        if (!success)
            _logger.LogError("InternalSaveRecord: CopyBLock failed for {RecordUID} at {RecordLoc} of {RecordSize} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);

        return success;
        }

    // export the record data to to another file
    internal bool           InternalExportRecord(VFatRecord vfatRec, DataRecord record, string fileName)
        {
        // export the record data portion
        if (vfatRec == null || record == null || string.IsNullOrEmpty(fileName))
            return false;
        // open data file for writing
        FileStream file;
        // The target is created or truncated before any data is read.
        try
            {
            file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            }
        catch (Exception ex)
            {
            _logger.LogWarning(ex, "InternalExportRecord: Could not open file {FileName} for writing.", fileName);
            return false;
            }
        // The load runs inside a SyncAutoLock on this manager. Instead of parsing, the delegate
        // copies every loaded byte, decompressed if needed, to the start of the target file.
        using (var syncLock = new SyncAutoLock(this))
            {
            // get ready for reading data
            bool success = InternalLoadRecord(
                vfatRec,
                record,
                (reader, tag) =>
                    {
                    // The length is that of the loaded data in the scratch stream, which
                    // InternalLoadRecord sets to the record's uncompressed length.
                    int length = (int)reader.BaseStream.Length;
                    return CopyBlock(reader.BaseStream, 0, length, file, 0);
                    },
                null);
            file.Close();
            return success;
            }
        }

    /// <summary>
    /// Frees the record's block, merging it with free neighbours, then drops the record from the
    /// dictionary; the result tells whether the UID was registered.
    /// </summary>
    internal bool           InternalRemoveRecord(VFatRecord vfatRec, DataRecord record)
        {
        // remove the record data portion
        if (record == null)
            return false;

        // Read before RecordFree, which resets the header.
        int recordUID = vfatRec._recordUID;
        // free a slot in the free records
        if (!RecordFree(vfatRec))
            {
            _logger.LogError("InternalRemoveRecord: Record is not free for {RecordUID} at {RecordLoc} of {RecordSize} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
            return false;
            }

        // Flushed before the dictionary is touched, so the freed block is on disk even when the
        // UID was not registered.
        Flush();
        return _recordDictionary.Remove(recordUID);
        }

    /// <summary>
    /// Copies a record's stored data bytes, as they are on disk and without decompressing, from
    /// this file into a new or existing record in toManager. toManager allocates the block. The
    /// bytes go from 50 bytes past the source location to 50 bytes past the new location.
    /// </summary>
    internal bool           InternalCopyAltStream(VFatRecord vfatRec, DataManager toManager, VFatRecord vfatNew, DataRecord recNew)
        {
        // copy an alternate stream data portion
        if (vfatRec == null || toManager == null || vfatNew == null || recNew == null || toManager._fileAccess == FileAccess.Read)
            return false;

        // get ready for copying of data
        int recHdrLen = 50;
        // recLen is the trimmed block size; only the data size is requested, since MaybeAllocRec
        // adds the header itself.
        int recLen = vfatRec._dataSize + recHdrLen;
        bool newRecord = false;
        // set up new alt stream record
        if (!MaybeAllocRec(toManager, vfatNew, recLen - recHdrLen, out newRecord))
            return false;
        // copy the alt stream data
        int recLoc = vfatRec._recordLoc + recHdrLen;
        int newLoc = vfatNew._recordLoc + recHdrLen;
        // When both managers share one stream, CopyBlock sees the same stream and seeks before
        // every read and write.
        bool success = CopyBlock(this._fileStream, recLoc, recLen - recHdrLen, toManager._fileStream, newLoc);
        if (newRecord)
            {
            // The new record is counted and registered in toManager, not in this manager.
            toManager.IncrementRecordCounter();
            toManager._recordDictionary.Add(vfatNew._recordUID, recNew);
            }
        toManager.Flush();

        if (!success)
            _logger.LogError("InternalCopyAltStream: CopyBlock failed for {RecordUID} at {RecordLoc} of {RecordSize} bytes.", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);

        return success;
        }

    #endregion

    #region Private Methods
    /// <summary>
    /// Reads the file header, then walks the blocks from just after it, stepping by each header's
    /// _recordSize. Free blocks fill the free list. Other blocks become records through the
    /// factories and, unless they are sub-blocks, are loaded at once. After the walk a root folder
    /// must exist, and ResolveRecords links folders, alternate streams and parents. An unreadable
    /// header or a bad size aborts the load with FileReadException.
    /// </summary>
    private void            LoadFile(bool validateLoad, int[]? typesToLoad)
        {
        // get the write lock
        using (new SyncAutoLock(this))
            {
            // read the file header
            if (!Seek(0) || !_fileHeader.ReadData(_fileReader))
                throw new FileReadException("Failed to read file header.");

            // load all file records
            int curPos      = (int)_fileStream.Position;
            int endPos      = (int)_fileStream.Length;
            var vfatRec     = new VFatRecord();
            DataRecord? record = null;
            int errorCount  = 0;
            UnknownRecordWarnings? unknownWarnings = null;

            try
                {
                // The step uses the size from the header just read, so blocks must tile the file
                // exactly from the file header to the end.
                for (; curPos < endPos; curPos += vfatRec._recordSize)
                    {
                    // read the record header
                    if (!Seek(curPos) || !vfatRec.ReadData(_fileReader))
                        {
                        // error reading the record
                        if (!RecoverFromLoadError(ref curPos))
                            throw new FileReadException($"ERROR: LoadFile(1) reading record {curPos}");
                        }
                    // A size of zero would loop forever, and a size past the end would read beyond
                    // the file, so either one stops the load.
                    if (vfatRec._recordSize <= 0 || vfatRec._recordSize > endPos - curPos)
                        throw new FileReadException($"ERROR: LoadFile(2) invalid record size {vfatRec._recordSize} at {curPos}");
                        // The location comes from the walk, not from the stored header. Blocks
                        // whose object type ID is outside a given typesToLoad are skipped
                        // entirely: they are neither loaded nor put on the free list.
                        vfatRec._recordLoc  = curPos;
                    
                    // process free records
                    if (vfatRec._type == VFatBlockType.FreeBlock)
                        AddFreeRecordToList(new VFatRecord(VFatBlockType.FreeBlock, vfatRec._recordLoc, vfatRec._recordSize));
                    else if (typesToLoad == null || typesToLoad.Contains(vfatRec._objectTypeID))
                        {
                        // locate a record by objectTypeID
                        record  = DefaultCreateRecord(vfatRec._objectTypeID);
                        // if not a well-known type, see if our child can create the record
                        if (record == null)
                            record = CreateRecord(vfatRec._objectTypeID);
                        // A null record, or one that rejects the header, is only counted for the
                        // unknown-type summary; this includes a second root folder, for which
                        // DefaultCreateRecord returns null.
                        if (record != null && record.InternalSetHeaderOnLoad(vfatRec))
                            {
                            // load the record information
                            if (vfatRec._type != VFatBlockType.SubBlock)
                                {
                                // if failed then we are loading garbage, so write a free block.
                                if (!InternalLoadRecord(vfatRec, record, null, null))
                                    {
                                    _logger.LogError("LoadFile: InternalLoadRecord failed to read record {RecoredUID} at {RecordLen}.", vfatRec._recordUID, vfatRec._recordLoc);
                                    // A root folder that cannot be read leaves the file without a
                                    // usable root, so it is fatal even without validation.
                                    if (record.RecordType == DataRecordType.RootFolder)
                                        throw new FileReadException($"ERROR: LoadFile(3) reading RootFolder record {vfatRec._recordUID} at {vfatRec._recordLoc}");
                                    // With validation the unreadable block is turned into a free
                                    // block and the record is not registered; without validation
                                    // the record is kept in the dictionary as created.
                                    if (validateLoad)
                                        {
                                        NewAndWriteFreeRecord(vfatRec._recordLoc, vfatRec._recordSize);
                                        continue;
                                        }
                                    }
                                else
                                    {
                                    if (record.RecordType == DataRecordType.RootFolder)
                                        _rootFolder = (DataFolder)record;
                                    }
                                }
                            // insert the record by recordUID into the sorted record list
                            try
                                {
                                // A duplicate UID makes Add throw; the first record with a UID
                                // stays, and later ones are dropped and counted.
                                _recordDictionary.Add(vfatRec._recordUID, record);
                                }
                            // ignores adding multiple folder entries with same uid, the first entry wins.
                            catch (ArgumentException ex)
                                {
                                errorCount++;
                                // Logging is thinned out: warnings for the 1st, 2nd, 10th and
                                // 100th duplicate, then every 1000th.
                                if (errorCount == 1 || errorCount == 2 || errorCount == 10 || errorCount == 100 || errorCount % 1000 == 0)
                                    _logger.LogWarning(ex, "LoadFile(4) adding record {RecordUID} at {RecordLoc} (count {ErrorCount}).", vfatRec._recordUID, vfatRec._recordLoc, errorCount);
                                }
                            }
                        else
                            {
                            // Created on the first unknown type of this load; the finally below
                            // logs its summary even when the load throws.
                            unknownWarnings ??= new UnknownRecordWarnings(_logger, Path.GetFileName(_fullPath));
                            unknownWarnings.Add(vfatRec._objectTypeID);
                            }
                        }
                    }

                // A file without a loaded root folder record cannot be used.
                if (_rootFolder == null)
                    throw new FileReadException("No root folder found.");
                }
            finally
                {
                // Log a summary of unknown record types instead of logging every unknown record individually.
                unknownWarnings?.LogSummary();
                }

            // flush the writes
            Flush();

            // file is loaded, we can now resolve the records
            ResolveRecords(validateLoad);
            }
        }


    /// <summary>
    /// Returns false for every position, so an unreadable header ends LoadFile with an exception
    /// and marks CompactFile as failed; curPos is left unchanged.
    /// </summary>
    private static bool     RecoverFromLoadError(ref int curPos)
        {
        return false;
        }


    /// <summary>
    /// Two passes over the records in UID order. The first resolves each folder's contents and
    /// attaches each alternate stream to its owner, collecting streams whose owner is missing. With
    /// validateLoad those orphans are deleted, and any other record with no parent folder, except
    /// the root folder and alternate streams, is added to DefaultFolder. OnLoad runs for all of
    /// those records either way.
    /// </summary>
    private void            ResolveRecords(bool validateLoad)
        {
        // iterate over the records collecting a list of orphaned records
        var orphanedRecords = new List<DataRecord>();
        foreach (var record in _recordDictionary.Values)
            {
            switch (record.RecordType)
                {
                case DataRecordType.RootFolder:
                case DataRecordType.Folder:
                    ((DataFolder)record).InternalResolveLoad(this, validateLoad);
                    break;
                case DataRecordType.AltStream:
                    DataRecord?  ownerRecord  = null;
                    // The owner is found by OwnerID; without validation an ownerless stream stays
                    // in the dictionary unattached.
                    if (_recordDictionary.TryGetValue(record.OwnerID, out ownerRecord))
                        ownerRecord.InternalAddAltStreamOnLoad((DataRecord.InternalAltStreamRec)record);
                    else if (validateLoad)
                        orphanedRecords.Add(record);
                    break;
                }
            }
        // free any orphaned records
        if (validateLoad)
            {
            // Deleting happens only after the first loop has finished enumerating the dictionary.
            foreach (var orphanRecord in orphanedRecords)
                orphanRecord.Delete();
            }
        // owner all other records
        DataFolder defaultFolder = DefaultFolder ?? _rootFolder!;
        // DefaultFolder is virtual, so a derived manager can send parentless records to another
        // folder; the root is used when it returns null.
        foreach (var record in _recordDictionary.Values.Where(record => record.RecordType != DataRecordType.AltStream && record.RecordType != DataRecordType.RootFolder))
            {
            if (validateLoad)
                {
                if (record.ParentFolders == null || record.ParentFolders.Count <= 0)
                    defaultFolder.Add(record);
                }
            record.OnLoad();
            }
        }

    // Record Factory
    private DataRecord? DefaultCreateRecord(int objectType)
        {
        // check our standard known records
        if (objectType == (int)DataObjectType.Record)
            return new DataRecord();
        else if (objectType == (int)DataObjectType.Folder)
            return new DataFolder();
        else if (objectType == (int)DataObjectType.RootFolder)
            {
            // if root folder is already set, then skip this one
            if (_rootFolder != null)
                return null;
            // The first root folder record is built by the overridable CreateRootFolder; later
            // ones get null once _rootFolder has been set from a loaded root.
            return CreateRootFolder(this);
            }
        else if (objectType == (int)DataObjectType.AltStreamRec)
            return new DataRecord.InternalAltStreamRec();
        else if (objectType == (int)DataObjectType.SortedFolder)
            return new SortedDataFolder();
        else
            return null;
        }

    // file stream operations
    private void            Flush()
        {
        // Throws rather than returning false, so callers must flush only while a stream is set.
        if (_fileStream == null)
            throw new InvalidOperationException("No fileStream to Flush.");
        _fileStream.Flush();
        }

    private bool            Seek(int pos) => SeekStream(_fileStream, pos);

    /// <summary>
    /// Seeks from the start and succeeds only if the stream lands exactly on pos; a seek that
    /// throws, including on a null or closed stream, is logged and gives false.
    /// </summary>
    private bool            SeekStream(Stream stream, int pos)
        {
        try
            {
            return (stream.Seek(pos, SeekOrigin.Begin) == pos);
            }
        catch (Exception ex)
            {
            _logger.LogError(ex, "SeekStream to pos: {Pos}", pos);
            return false;
            }
        }

    /// <summary>
    /// Positions the file stream at the record's header; false for a null record or a failed seek.
    /// </summary>
    private bool            SeekRecordHeader(VFatRecord? vfatRec)
        {
        if (vfatRec == null || !Seek(vfatRec._recordLoc))
            return false;
        return true;
        }

    /// <summary>
    /// Compares the whole block size, header included, with a request that also includes the
    /// header.
    /// </summary>
    private static bool     RecordLargeEnough(VFatRecord? vfatRec, int reqSize)
        {
        return (vfatRec!._recordSize >= reqSize);
        }




    /// <summary>
    /// Keeps the record's block when it already holds reqSize bytes. Otherwise it allocates a new
    /// block, writes the header there, and only then frees the old block. Allocating first means a
    /// failed allocation leaves the old block in place and off the free list, and the new block can
    /// never be the old one. A negative location or a size of 0 leaves nothing to free, and
    /// BlockFree treats that as success.
    /// </summary>
    private bool            RecordRealloc(VFatRecord? vfatRec, int reqSize)
        {
        if (vfatRec == null)
            return false;
        if (RecordLargeEnough(vfatRec, reqSize))
            return true;

        int oldLoc      = vfatRec._recordLoc;
        int oldSize     = vfatRec._recordSize;
        if (!RecordAlloc(vfatRec, reqSize))
            {
            _logger.LogError("Realloc record {RecordUID} to {ReqSize} bytes failed.", vfatRec._recordUID, reqSize);
            return false;
            }

        return BlockFree(oldLoc, oldSize);
        }

    /// <summary>
    /// Takes a block of at least reqSize bytes, stores its location and actual size in the header,
    /// then writes the header there. The actual size can exceed reqSize when a whole free block is
    /// used.
    /// </summary>
    private bool            RecordAlloc(VFatRecord? vfatRec, int reqSize)
        {
        if (vfatRec == null)
            return false;
        if (!BlockAlloc(reqSize, out var recordLoc, out var recordSize))
            return false;

        // a free record was found and we can use it
        vfatRec._recordLoc  = recordLoc;
        vfatRec._recordSize = recordSize;

        // write the record header on the final slot
        return InternalSaveRecordHeader(vfatRec);
        }

    private bool            RecordFree(VFatRecord? vfatRec)
        {
        if (vfatRec == null)
            return false;
        if (BlockFree(vfatRec._recordLoc, vfatRec._recordSize))
            {
            vfatRec.Reset();
            return true;
            }
        _logger.LogError("Free record {RecordUID}", vfatRec._recordUID);
        return false;
        }

    /// <summary>
    /// Finds space for reqSize bytes in three steps. First it binary-searches for a free block of
    /// exactly that size. Failing that, it takes the first larger free block, split when the rest
    /// is at least MinFreeRecordSalvage bytes. Otherwise it adds new space at the end of the file.
    /// recordSize is reqSize unless a larger free block is used whole.
    /// </summary>
    private bool            BlockAlloc(int reqSize, out int recordLoc, out int recordSize)
        {
        recordLoc   = -1;
        recordSize  = reqSize;
        int lo      = 0,
            hi      = _freeRecords.Count - 1,
            startPos= 0;
        // perform a binary search over the free record list to see if we have
        // a free record that is exact size as our data requirement
        while (lo <= hi)
            {
            // Without an exact match the search ends with startPos at the last probe, and every
            // free block before it is smaller than reqSize, so the scan below can start there.
            startPos        = (lo + hi ) / 2;
            int searchSize  = _freeRecords[startPos]._recordSize;
            if (reqSize < searchSize)
                hi = startPos - 1;
            else if (reqSize > searchSize)
                lo = startPos + 1;
            else
                {
                recordLoc = _freeRecords[startPos]._recordLoc;
                _freeRecords.RemoveAt(startPos);
                return true;
                }
            }

        // Look through free list for anything that is big enough based on split settings
        for ( ; startPos < _freeRecords.Count; startPos++)
            {
            // Example with free sizes 80, 120 and 300 and a 100-byte request. The probe ends at
            // 80, which is too small, and 120 leaves 20, under the split minimum, so all 120 bytes
            // are taken. With only the 300-byte block present, it would be split into 100 used
            // bytes and a 200-byte free block.
            var freeRec     = _freeRecords[startPos];
            int freeLoc     = freeRec._recordLoc;
            // split the free record?
            if (CanSplitFreeRecord(freeRec, reqSize) && SplitAndWriteFreeRecord(startPos, reqSize))
                {
                recordLoc   = freeLoc;
                return true;
                }
            // if the current free record is large enough, then use it
            if (freeRec._recordSize > reqSize)
                {
                recordLoc   = freeLoc;
                recordSize  = freeRec._recordSize;
                _freeRecords.RemoveAt(startPos);
                return true;
                }

            }

        // no free records found that are big enough, so we need to add to the end of the file
        int endPos  = (int)_fileStream.Length;
        // Growing the file reserves the space; nothing is written into it here, and the caller's
        // header write follows.
        try
            {
            _fileStream.SetLength(endPos + reqSize);
            }
        catch (Exception ex)
            {
            _logger.LogError(ex, "BlockAlloc failed to set stream length to {Length} bytes.", endPos + reqSize);
            return false;
            }
        // good, return the end of file position
        recordLoc   = endPos;
        return true;
        }




    /// <summary>
    /// Returns a block to the free list, merging it with a free block that ends where it starts and
    /// one that starts where it ends. For example, free space 100..160, the freed block 160..240
    /// and free space 240..310 become one free block at 100 of 210 bytes. The merged block gets a
    /// new free header and list entry, and the old entries are removed.
    /// </summary>
    private bool            BlockFree(int recordLoc, int recordSize)
        {
        // A block with no location or no size, as for a record never stored, has nothing to free
        // and counts as success.
        if (recordLoc < 0 || recordSize <= 0)
            return true;

        int     freeLoc     = recordLoc,
                freeSize    = recordSize;
        int     freeEnd     = freeLoc + freeSize;
        int     beforeIdx   = -1,
                afterIdx    = -1;
        // Look at the free records to see if we can combine
        // this record with any that are already on the free list.
        // Ideally, we would want to combine our free space with a record
        // that is already on our free list so that the space can be
        // used slightly more efficiently.
        for (int i = 0; i < _freeRecords.Count; i++)
            {
            // Matches use exact byte offsets, so only touching blocks merge; the scan stops early
            // once both neighbours are found.
            var currFreeRec = _freeRecords[i];
            int currFreeEnd = currFreeRec._recordLoc + currFreeRec._recordSize;
            // is current locations start exactly where our end is?
            // then combine our free with theirs
            if (currFreeRec._recordLoc == freeEnd)
                {
                afterIdx = i;
                if (beforeIdx >= 0)
                    break;
                }
            // otherwise is their end exactly where our start is?
            // then combine our free with theirs
            else if (currFreeEnd == freeLoc)
                {
                beforeIdx = i;
                if (afterIdx >= 0)
                    break;
                }
            }

        bool    freeBeforeRec   = (beforeIdx >= 0),
                freeAfterRec    = (afterIdx >= 0);

        // combine adjacent free record if we can find one
        byte[]  blankHeader = new byte[50];
        // remove the before record
        if (freeBeforeRec)
            {
            // The freed block's own header now lies inside the merged block and is blanked with 50
            // zero bytes. The merged block starts at the earlier free block's header, which
            // NewAndWriteFreeRecord rewrites.
            var beforeRec  = _freeRecords[beforeIdx];
            if (Seek(freeLoc))
                _fileStream.Write(blankHeader, 0, blankHeader.Length);
            freeLoc    -= beforeRec._recordSize;
            freeSize   += beforeRec._recordSize;
            _freeRecords.RemoveAt(beforeIdx);
            // Removing the earlier entry shifts later list entries down by one, so afterIdx is
            // corrected when it came after it.
            if (freeAfterRec && afterIdx > beforeIdx)
                afterIdx--;
            }

        // remove the after record
        if (freeAfterRec)
            {
            // The following free block's header also ends up inside the merged block and is
            // blanked.
            var afterRec   = _freeRecords[afterIdx];
            freeSize   += afterRec._recordSize;
            if (Seek(afterRec._recordLoc))
                _fileStream.Write(blankHeader, 0, blankHeader.Length);
            try
                {
                _freeRecords.RemoveAt(afterIdx);
                } 
            catch (Exception ex)
                {
                _logger.LogError(ex, "Attempt to free memory failed at afterIdx {AfterIdx}.", afterIdx);
                }
            }

        // Create the new record and add it to the free record list
        if (NewAndWriteFreeRecord(freeLoc, freeSize) < 0)
            return false;

        // indicate success
        return true;
        }
    
    /// <summary>
    /// Splitting needs a leftover of at least MinFreeRecordSalvage bytes; a block smaller than the
    /// request gives a negative leftover and never qualifies.
    /// </summary>
    private static bool     CanSplitFreeRecord(VFatRecord? freeRec, int reqSize)
        {
        return (freeRec!._recordSize - reqSize) >= MinFreeRecordSalvage;
        }

    /// <summary>
    /// Cuts the free block at freeRecIdx into reqSize bytes at its start for the caller and a new
    /// free block with the rest right after them. The old entry is then removed, and the caller
    /// writes the header of the used part.
    /// </summary>
    private bool            SplitAndWriteFreeRecord(int freeRecIdx, int reqSize)
        {
        // split the record by creating a new free record of the remainder
        var src             = _freeRecords[freeRecIdx];
        int startLoc        = src._recordLoc;
        int splitSize       = src._recordSize - reqSize;
        int splitLoc        = startLoc + reqSize;
        // Example: a 300-byte free block at 1000 with a 100-byte request gives a new free block of
        // 200 bytes at 1100.
        int newIdx          = NewAndWriteFreeRecord(splitLoc, splitSize);
        if (newIdx < 0)
            {
            _logger.LogError("SplitAndWriteFreeRecord create free record at {NewLoc} of {NewSize} bytes.", splitLoc, splitSize);
            return false;
            }
        // remove the original free record if it wasn't removed when we added the new one
        if (newIdx <= freeRecIdx)
            freeRecIdx++;
        // The remainder is smaller than the original, so it is inserted at or before the
        // original's index, pushing the original up one place; the index is corrected before
        // removal.
        _freeRecords.RemoveAt(freeRecIdx);
        return true;
        }

    /// <summary>
    /// Adds a free block to the sorted list, then writes its free header to the file and flushes.
    /// Returns the list index, or -1 after taking the entry out again when the header cannot be
    /// written, as in read-only mode.
    /// </summary>
    private int             NewAndWriteFreeRecord(int recordLoc, int recordSize)
        {
        // insert the record into the free record list
        var     newRec  = new VFatRecord(VFatBlockType.FreeBlock, recordLoc, recordSize);
        int     newIdx  = AddFreeRecordToList(newRec);
        if (newIdx < 0)
            {
            _logger.LogError("NewAndWriteFreeRecord failed to add free record at {RecordLoc} of {RecordSize} bytes to free list.", recordLoc, recordSize);
            return -1;
            }

        // store the new record
        if (!InternalSaveRecordHeader(newRec))
            {
            _logger.LogError("NewAndWriteFreeRecord write free record header at {RecordLoc} of {RecordSize} bytes failed.", recordLoc, recordSize);
            try
                {
                _freeRecords.RemoveAt(newIdx);
                } 
            catch (Exception ex)
                {
                _logger.LogError(ex, "Attempt to remove an entry from the free records list that does not exist at index {RecIdx}.", newIdx);
                }
            return -1;
            }

        Flush();
        return newIdx;
        }

    /// <summary>
    /// Binary insertion that keeps the list sorted by ascending size; a new entry goes after the
    /// equal-size entry the search stops on. With sizes 64, 128, 128, 256, inserting 128 stops on
    /// index 1 and inserts at 2, and inserting 100 inserts at 1. An empty list inserts at 0.
    /// </summary>
    private int             AddFreeRecordToList(VFatRecord newRec)
        {
        // for now, this is a simple list, but we could optimize it to a more advanced data structure if we need to
        int     newSize     = newRec._recordSize,
                lo          = 0,
                hi          = _freeRecords.Count - 1;
        int     index       = 0;
        bool    small_or_eq = false; // stays false for an empty list
        while (lo <= hi)
            {
            index           = (lo + hi ) / 2;
            int currSize    = _freeRecords[index]._recordSize;
            if (newSize < currSize)
                {
                hi = index - 1;
                small_or_eq = false;
                }
            else if (newSize > currSize)
                {
                lo = index + 1;
                small_or_eq = true;
                }
            else // must be the same
                {
                small_or_eq = true;
                break;
                }
            }
        // If we can insert it before or after a slot of the same size, then
        // insert it after (Asc dir)
        if (small_or_eq)
            index++;
        // should never happen
        if (index < 0)
            {
            _logger.LogError("AddFreeRecordToList found negative index {Index}.", index);
            return -1;
            }
        // insert the new record into our sorted free list
        _freeRecords.Insert(index, newRec);
        return index;
        }

    /// <summary>
    /// Gives a record a UID if it has none, sets its data size and makes sure its block holds the
    /// 50-byte header plus dataLen bytes, moving the record when the block is too small; the header
    /// is then written. mngr is the manager whose file and UIDs are used. added reports that a UID
    /// was assigned here, and on failure that UID is taken back.
    /// </summary>
    private bool            MaybeAllocRec(DataManager? mngr, VFatRecord vfatRec, int dataLen, out bool added)
        {
        added       = false;
        if (mngr == null || vfatRec == null)
            return false;

        // Save the Record
        int hdrLen      = 50;   // record header size
        int reqSize     = hdrLen + dataLen;
        // A negative UID marks an unsaved record; its size is set to 0 so it always goes through
        // RecordRealloc and gets a block.
        if (vfatRec._recordUID < 0)
            {
            // assign a new record UID
            vfatRec._recordUID  = mngr._fileHeader.NextRecordUID+1;
            vfatRec._recordSize = 0;
            added       = true;
            }

        // A new UID is one above the header's NextRecordUID; the header's counter is only advanced
        // later, after the data is written, through IncrementRecordCounter.
        vfatRec._dataSize   = dataLen;
        // check for record that needs to realloc
        if (vfatRec._recordLoc < 0 || !RecordLargeEnough(vfatRec, reqSize))
            {
            // RecordRealloc already wrote the header at the new location, so only the seek to the
            // data area is left.
            if (!mngr!.RecordRealloc(vfatRec, reqSize))
                {
                // if we added a record, reverse the record counter
                if (added)
                    vfatRec._recordUID  = -1;
                _logger.LogError("MaybeAllocRec: RecordRealloc failed for {RecordUID} at {RecordLoc} of {RecordSize} bytes.", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
                return false;
                }
            if (!Seek(vfatRec._recordLoc + hdrLen))
                return false;
            }
        else
            {
            // The block is big enough, so only the header with the new data size is rewritten in
            // place.
            if (!mngr.InternalSaveRecordHeader(vfatRec))
                {
                // if we added a record, reverse the record counter
                if (added)
                    vfatRec._recordUID  = -1;
                _logger.LogError("MaybeAllocRec: InternalSaveRecordHeader failed for {RecordUID} at {RecordLoc} of {RecordSize} bytes.", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
                return false;
                }
            }
        return true;
        }

    /// <summary>
    /// Copies inLength bytes from inLoc of one stream to outLoc of another in chunks through the
    /// scratch buffer, reporting whole percentages to progress when they change. Returns false on a
    /// failed seek, a short read or a write error, and the output may then hold part of the data.
    /// </summary>
    private bool            CopyBlock(Stream inStream, int inLoc, int inLength, Stream outStream, int outLoc, IProgress<int>? progress = null)
        {
        // Chunks are as large as the scratch stream's capacity, and the last one shrinks to what
        // is left. With a 262144-byte chunk, 614400 bytes go as 262144, 262144 and 90112.
        int     chunkSize   = _memStream.Capacity;
        var     buffer      = _memStream.GetBuffer();
        int     bytesRead   = chunkSize;
        int     lenToCopy   = inLength;
        int     lenCopied   = 0;
        int     inPct       = 0;
        int     lastPct     = 0;
        bool    success     = true;
        // Both sides of the same stream share one position, so each chunk seeks to the input,
        // reads, then seeks to the output before writing; separate streams are positioned once up
        // front.
        bool    sameStream  = inStream == outStream;
        if ((!sameStream && !SeekStream(inStream, inLoc)) || !SeekStream(outStream, outLoc))
            return false;

        _memStream.SetLength(chunkSize);
        while (lenCopied < lenToCopy)
            {
            if (bytesRead > (lenToCopy - lenCopied))
                {
                bytesRead   = lenToCopy - lenCopied;
                // WriteTo writes the scratch stream's whole length, so the length is cut to the
                // size of the last chunk.
                _memStream.SetLength(bytesRead);
                }
            // Seek to the input position
            if (sameStream && !SeekStream(inStream, inLoc))
                {
                success     = false;
                break;
                }
            // Read the chunk data to the memory buffer
            if (inStream.Read(buffer, 0, bytesRead) != bytesRead)
                {
                success     = false;
                break;
                }
            // Seek to the output position again, since it should be the same stream
            if (sameStream && !SeekStream(outStream, outLoc))
                {
                success     = false;
                break;
                }
            try
                {
                _memStream.WriteTo(outStream);
                }
            catch (Exception ex)
                {
                _logger.LogError(ex, "CopyBlock: Error writing output file.");
                success     = false;
                break;
                }
            // Update counters
            inLoc          += bytesRead;
            outLoc         += bytesRead;
            lenCopied      += bytesRead;
            if (progress != null)
                {
                // Percent of the total copied so far, in whole steps; a zero-length copy never
                // enters the loop.
                inPct       = (lenCopied * 100) / lenToCopy;
                if (inPct != lastPct)
                    {
                    lastPct = inPct;
                    progress.Report(lastPct);
                    }
                }
            }

        return success;
        }

    #endregion   
    }
