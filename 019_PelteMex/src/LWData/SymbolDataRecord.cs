/*
 * Represents a single symbol record (object type 2035) whose image frames live in the record's
 * alternate streams, colour frames first and mono frames last. The body stores image type, size
 * and mono frame count behind a version byte, and the frame layout properties are derived from the
 * stream count and that mono count. LoadImage decodes one stream through ImageFactory. The
 * SaveImage overloads write either a file's raw bytes or an IImage into a chosen or appended
 * stream.
 */
using System;
using System.IO;
using DataManager;
using PelteMex.Atom.Render;

namespace PelteMex.LWData;

public class SymbolDataRecord : DataRecord
{
    private const byte _currentVersion = 3;

    public override int ObjectTypeID => 2035;

    public SymbolImageType SymbolType { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }

    /// <summary>
    /// This is the number of trailing alternate streams that hold mono frames; the streams before
    /// them are colour frames.
    /// </summary>
    public byte MonoFrameCount { get; set; }

    public int FrameCount => AltStreamCount;

    /// <summary>
    /// For example, 5 streams with MonoFrameCount 2 give colour frames at 0 to 2, and
    /// MonoFrameOffset 3 points at the first mono frame.
    /// </summary>
    public int ColorFrameCount => AltStreamCount - MonoFrameCount;

    public int MonoFrameOffset => ColorFrameCount;

    public bool HasMonoImage => MonoFrameCount > 0;

    public SymbolDataFolder SymbolFolder => (SymbolDataFolder)base.ParentFolders![0];

    public SymbolDataManager SymbolManager => SymbolFolder.SymbolManager;

    public SymbolDataRecord()
    {
    }

    public SymbolDataRecord(string name)
        : base(name)
    {
    }

    public override bool CopyOrClone(DataRecord sourceRecord, bool useCopy)
    {
        if (sourceRecord is not SymbolDataRecord symbolDataRecord)
        {
            return false;
        }
        if (!base.CopyOrClone(sourceRecord, useCopy))
        {
            return false;
        }
        // Only these four metadata properties are copied here, and only after the base copy
        // succeeds.
        SymbolType = symbolDataRecord.SymbolType;
        Width = symbolDataRecord.Width;
        Height = symbolDataRecord.Height;
        MonoFrameCount = symbolDataRecord.MonoFrameCount;
        return true;
    }

    public override bool ReadData(BinaryReader br)
    {
        if (!base.ReadData(br))
        {
            return false;
        }
        // Version gates for MonoFrameCount: version 2 stored a bool, mapped to 0 or 1, and version
        // 3 and later store a byte count. Version 1 has no such field, so the count keeps its
        // current value, which is 0 on a new record.
        byte b = br.ReadByte();
        SymbolType = (SymbolImageType)br.ReadByte();
        Width = br.ReadInt32();
        Height = br.ReadInt32();
        if (b == 2)
        {
            MonoFrameCount = (byte)(br.ReadBoolean() ? 1 : 0);
        }
        else if (b >= 3)
        {
            MonoFrameCount = br.ReadByte();
        }
        return true;
    }

    public override bool WriteData(BinaryWriter bw)
    {
        if (!base.WriteData(bw))
        {
            return false;
        }
        // The current layout (version 3) is always written, so an older record that is read and
        // saved is upgraded. For example, a version 2 bool true becomes count byte 1.
        bw.Write(_currentVersion);
        bw.Write((byte)SymbolType);
        bw.Write(Width);
        bw.Write(Height);
        bw.Write(MonoFrameCount);
        return true;
    }

    public IImage? LoadImage()
    {
        return LoadImage(0);
    }

    public IImage? LoadImage(int index)
    {
        // If no stream exists at this index, the method returns null.
        AltStream? altStream = GetAltStream(index);
        if (altStream == null)
        {
            return null;
        }
        IImage? image = null;
        // The callback fills the captured image variable; the return value of Load is ignored.
        altStream.Load(delegate (BinaryReader reader, object? _)
        {
            image = ImageFactory.LoadFromReader(reader);
            return true;
        }, null);
        // A missing image stays null, and a loaded but invalid image also becomes null. Callers
        // therefore get either a valid image or null.
        if (image == null || image.IsValid)
        {
            return image;
        }
        return null;
    }

    public bool SaveImage(string path, int streamIndex)
    {
        // A negative index means append: with 3 existing streams the new index is 3.
        if (streamIndex < 0)
        {
            streamIndex = AltStreams!.Count;
        }
        RecordCompressionEnum compressionType = RecordCompressionEnum.None;
        string text = Path.GetExtension(path).ToLower();
        // Only .wmf and .emf files are compressed, and the extension check ignores case.
        if (text == ".wmf" || text == ".emf")
        {
            compressionType = RecordCompressionEnum.ZipLib;
        }
        return SaveSpecificAltStream(streamIndex, delegate (BinaryWriter bw, object? _)
        {
            // A missing source file makes the save callback return false.
            if (!File.Exists(path))
            {
                return false;
            }
            FileInfo fileInfo = new FileInfo(path);
            using FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] buffer = new byte[4096];
            // The file is copied in chunks of up to 4096 bytes, so a 10000-byte file is written as
            // 4096, 4096 and 1808. A short read stops the copy and returns false.
            int count = (int)fileInfo.Length;
            while (count > 0)
            {
                int chunkSize = 4096;
                if (chunkSize > count)
                {
                    chunkSize = count;
                }
                if (fileStream.Read(buffer, 0, chunkSize) != chunkSize)
                {
                    return false;
                }
                bw.Write(buffer, 0, chunkSize);
                count -= chunkSize;
            }
            return true;
        }, null, compressionType);
    }

    public bool SaveImage(IImage image, int streamIndex)
    {
        if (streamIndex < 0)
        {
            streamIndex = AltStreams!.Count;
        }
        // The image writes itself into the stream and may report a symbol type. SymbolType changes
        // only when it does.
        bool result = image.SaveToDataManager(this, streamIndex, out var symbolType);
        if (symbolType.HasValue)
        {
            SymbolType = symbolType.Value;
        }
        return result;
    }
}
