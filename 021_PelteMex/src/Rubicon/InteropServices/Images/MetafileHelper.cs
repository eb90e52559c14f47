using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace PelteMex.Rubicon.InteropServices.Images;

/// <summary>
/// Reads and writes metafile bytes through gdi32, and matches enhanced metafiles to IDs using
/// checksum tables loaded from TitanChecksumMap.dat.
/// </summary>
public class MetafileHelper {
  public const uint EnhancedSignature = 0x464D4520; // bytes are 20 45 4D 46

  private static readonly object ChecksumDictionariesLock = new();
  /// <summary>
  /// FindID and LoadChecksumDictionaries both loop this many times, so the file must hold exactly
  /// this many tables, in the same order as GetChecksum's indices.
  /// </summary>
  private const uint ChecksumLimit = 2; // How many checksums to compare
  private const string ChecksumFilename = "TitanChecksumMap.dat";
  private const ushort UnknownID = 0;

  /// <summary>
  /// Set only under the lock by GetChecksumDictionaries. A failed load leaves it null, so the next
  /// call tries the file again.
  /// </summary>
  private static volatile Dictionary<uint, uint>[]? _checksumDictionaries;

  [DllImport("gdi32", EntryPoint = "GetEnhMetaFileBits")]
  public static extern int GetEnhMetaFileBits(int hemf, int cbBuffer, byte[]? lpbBuffer);

  [DllImport("gdi32", EntryPoint = "GetMetaFileBitsEx")]
  public static extern int GetMetaFileBitsEx(int hmf, uint nSize, byte[]? lpvData);

  [DllImport("gdi32", EntryPoint = "DeleteMetaFile")]
  public static extern int DeleteMetaFile(int hmf);

  [DllImport("gdi32", EntryPoint = "DeleteEnhMetaFile")]
  public static extern int DeleteEnhMetaFile(int hmf);

  public static void SaveMemoryStream(MemoryStream ms, string fileName) {
    FileStream outStream = File.Create(fileName);

    ms.WriteTo(outStream);
    outStream.Flush();
    outStream.Close();
  }

  /// <summary>
  /// Returns a metafile object from a metafile stored in a raw byte array.
  /// </summary>
  /// <param name="data"></param>
  /// <returns></returns>
  [SupportedOSPlatform("windows6.1")]
  public static Metafile? GetMetafileFromData(byte[] data) {
    MemoryStream memStream = new(data);

    // Heaven help you if you don't seek to the beginning...
    memStream.Seek(0, SeekOrigin.Begin);

    Metafile? metafile = null; // This is our return value

    try {
      // We should, but don't process this exception...
      metafile = new Metafile(memStream);
    }
    catch (System.Exception) {
    }

    return metafile;
  }

  [SupportedOSPlatform("windows6.1")]
  public static Metafile GetMetafileFromData(byte[] data, ref MemoryStream? memoryStream) {
    // The stream is handed back through the ref parameter so the caller controls its lifetime
    // alongside the returned Metafile.
    memoryStream = new MemoryStream(data);

    return new Metafile(memoryStream);
  }

  /// <summary>
  /// Returns a byte array containing a series of bytes representing the Metafile.
  /// </summary>
  /// <param name="metafile"></param>
  /// <returns></returns>
  [SupportedOSPlatform("windows6.1")]
  public static byte[]? GetDataFromMetafile(Metafile? metafile) {
    byte[]? data = null;

    if (metafile == null) {
      return data;
    }

    MetafileHeader metafileHeader = metafile.GetMetafileHeader();
    // Once GetHenhmetafile is called, the Metafile can no longer be used and the handle is ours to
    // release, hence the Delete calls below.
    int intHandle = metafile.GetHenhmetafile().ToInt32();

    if (metafileHeader.IsWmf()) {
      // A null buffer returns the size needed. The second call fills a buffer of that size.
      uint nSize = (uint) GetMetaFileBitsEx(intHandle, 0, null);

      // Placeable WMF output gets a 22-byte header in front, laid out as MyPlaceableMetaHeader:
      // key, handle, four bounds, units per inch, reserved, then the checksum at 0x14.
      if (metafileHeader.IsWmfPlaceable()) {
        byte[] temp = new byte[nSize];
        GetMetaFileBitsEx(intHandle, nSize, temp);
        data = new byte[nSize + 22];

        MemoryStream memStream = new(data);
        BinaryWriter writer = new(memStream);

        writer.Write(0x9AC6CDD7);
        writer.Write((ushort) 0);
        writer.Write((short) metafileHeader.Bounds.Left);
        writer.Write((short) metafileHeader.Bounds.Top);
        writer.Write((short) metafileHeader.Bounds.Right);
        writer.Write((short) metafileHeader.Bounds.Bottom);
        // DpiX goes where MyPlaceableMetaHeader keeps wInch.
        writer.Write((ushort) metafileHeader.DpiX);
        writer.Write(0u);

        // The checksum is the XOR of the ten 16-bit words in bytes 0-19, which is everything
        // before the checksum field at offset 20.
        ushort tempChecksum = 0;

        // Set up the checksum.
        tempChecksum ^= BitConverter.ToUInt16(data, 0);
        tempChecksum ^= BitConverter.ToUInt16(data, 2);
        tempChecksum ^= BitConverter.ToUInt16(data, 4);
        tempChecksum ^= BitConverter.ToUInt16(data, 6);
        tempChecksum ^= BitConverter.ToUInt16(data, 8);
        tempChecksum ^= BitConverter.ToUInt16(data, 10);
        tempChecksum ^= BitConverter.ToUInt16(data, 12);
        tempChecksum ^= BitConverter.ToUInt16(data, 14);
        tempChecksum ^= BitConverter.ToUInt16(data, 16);
        tempChecksum ^= BitConverter.ToUInt16(data, 18);

        writer.Write(tempChecksum);
        writer.Close();
        memStream.Close();

        // The metafile records follow directly after the 22-byte header.
        Buffer.BlockCopy(temp, 0, data, 22, (int) nSize);
      }
      else {
        data = new byte[nSize];
        GetMetaFileBitsEx(intHandle, nSize, data);
      }

      // Get rid of the metafile handle...
      DeleteMetaFile(intHandle);
    }
    else if (metafileHeader.IsEmfOrEmfPlus()) {
      // Two calls again: one for the size, one to fill the buffer.
      int size = GetEnhMetaFileBits(intHandle, 0, null);

      data = new byte[size];

      // We don't handle segmented metafiles - I don't know how,
      // but we don't track segmented metafiles...
      GetEnhMetaFileBits(intHandle, size, data);

      // Get rid of the metafile handle...
      DeleteEnhMetaFile(intHandle);
    }

    return data;
  }

  /// <summary>
  /// Determines if a metafile is a classic (Windows 3.1x style) metafile.
  /// </summary>
  /// <param name="data"></param>
  /// <returns></returns>
  public static bool IsClassicMetafile(byte[] data) {
    // Offset 4 is mtVersion in MyClassicMetaHeader. The two values accepted are the same ones
    // GetClassicMetafileHeader checks.
    if (data.Length < 6) {
      return false;
    }

    ushort mtType = BitConverter.ToUInt16(data, 4);

    return (mtType == 0x100 || mtType == 0x300);
  }

  /// <summary>
  /// Determines if a metafile is an enhanced metafile.
  /// </summary>
  /// <param name="data"></param>
  /// <returns></returns>
  public static bool IsEnhancedMetafile(byte[] data) {
    // The signature sits at 0x28 (40), so at least 44 bytes are needed to read it.
    if (data.Length < 44) {
      return false;
    }

    uint dSignature = BitConverter.ToUInt32(data, 40);

    return dSignature == EnhancedSignature;
  }

  /// <summary>
  /// Returns a classic metafile header structure given a metafile byte array.
  /// </summary>
  /// <param name="data"></param>
  /// <returns></returns>
  public static MyClassicMetaHeader GetClassicMetafileHeader(byte[] data) {
    if (data == null || data.Length < Marshal.SizeOf<MyClassicMetaHeader>()) {
      throw new System.Exception("Metafile data too short");
    }

    // The array is pinned only while the header is copied out into the struct, then released at
    // once.
    GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned);
    MyClassicMetaHeader tmp = (MyClassicMetaHeader) Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof (MyClassicMetaHeader))!;

    gch.Free();

    if (tmp.mtVersion != 0x100 && tmp.mtVersion != 0x300) {
      throw new System.Exception("Metafile version mismatch");
    }

    return tmp;
  }

  /// <summary>
  /// Returns an enhanced metafile header structure given a metafile 
  /// byte array.
  /// </summary>
  /// <param name="data"></param>
  /// <returns></returns>
  public static MyEnhancedMetaHeader GetEnhancedMetafileHeader(byte[] data) {
    if (data == null || data.Length < Marshal.SizeOf<MyEnhancedMetaHeader>()) {
      throw new System.Exception("Metafile data too short");
    }

    GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned);
    MyEnhancedMetaHeader tmp = (MyEnhancedMetaHeader) Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof (MyEnhancedMetaHeader))!;

    gch.Free();

    if (tmp.dSignature != EnhancedSignature) {
      throw new System.Exception("Metafile signature mismatch");
    }

    return tmp;
  }

  /// <summary>
  /// Returns a public identifier for the metafile.
  /// </summary>
  /// <param name="data"></param>
  /// <param name="defaultID">If there is a valid default ID, simply return the default ID.</param>
  /// <returns>A public identifier from the public table, or zero if a public identifier cannot be determined.</returns>
  public static ushort FindID(byte[] data, ushort defaultID, string checksumFolderPath) {
    return FindID(data, defaultID, () => GetChecksumDictionaries(checksumFolderPath));
  }

  private static Dictionary<uint, uint>[]? GetChecksumDictionaries(string checksumFolderPath) {
    if (_checksumDictionaries == null) {
      lock (ChecksumDictionariesLock) {
        if (_checksumDictionaries == null && LoadChecksumDictionaries(checksumFolderPath, out Dictionary<uint, uint>[]? checksumDictionaries)) {
          _checksumDictionaries = checksumDictionaries;
        }
      }
    }

    return _checksumDictionaries;
  }

  /// <summary>
  /// Returns a public identifier for the metafile.
  /// </summary>
  /// <param name="data"></param>
  /// <param name="defaultID">If there is a valid default ID, simply return the default ID.</param>
  /// <returns>A public identifier from the public table, or zero if a public identifier cannot be determined.</returns>
  internal static ushort FindID(byte[] data, ushort defaultID, Func<Dictionary<uint, uint>[]?> getChecksumDictionaries) {
    // If we have a valid default, return it.
    if (defaultID >= 5000 && defaultID < 63000) {
      return defaultID;
    }

    // Only do processing on EMF files here.
    if (!IsEnhancedMetafile(data)) {
      return UnknownID;
    }

    // Old versions sometimes had the default id from the header, so we need to verify that
    // it's actually the image just in case the id is rendered obsolete
    if (defaultID > 0 && !EnhancedHasComments(data)) {
      // An ID outside 5000-62999 is trusted only when the EMF has no comment record. Otherwise it
      // must be confirmed by the checksum tables.
      return defaultID;
    }

    Dictionary<uint, uint>[]? checksumDictionaries = getChecksumDictionaries();

    if (checksumDictionaries == null) {
      return UnknownID;
    }

    // IsEnhancedMetafile guarantees only 44 bytes, but the header struct is 100 bytes, so shorter
    // data is rejected here.
    if (data.Length < Marshal.SizeOf<MyEnhancedMetaHeader>()) {
      return UnknownID;
    }

    // Process the EMF file...
    GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned);
    // At this point, we've verified that this is an EnhancedMeta file.
    MyEnhancedMetaHeader header = (MyEnhancedMetaHeader) Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof (MyEnhancedMetaHeader))!;

    gch.Free();

    uint tempId = uint.MaxValue;
    uint foundId = uint.MaxValue;

    // Every table must contain the checksum, or the result is UnknownID. An entry of uint.MaxValue
    // gives no opinion. Two different IDs give 0.
    for (int i = 0; i < ChecksumLimit; i++) {
      uint tempChecksum = GetChecksum(i, data, ref header);

      // If look-up was successful, grab the id
      if (checksumDictionaries[i].TryGetValue(tempChecksum, out foundId)) {
        // If there's a valid key entry
        if (foundId != uint.MaxValue) {
          if (foundId == tempId || tempId == uint.MaxValue || foundId == uint.MaxValue) {
            if (tempId == uint.MaxValue) {
              tempId = foundId;
            }
          }
          else {
            // The checksums disagree on the ID, so we must assume that we do not have a valid ID
            return 0;
          }
        }
      }
      else {
        // Checksum lookup failed.  No match!!!
        return UnknownID;
      }
    }

    // The stored ID is narrowed to ushort.
    if (tempId != uint.MaxValue) {
      return (ushort) tempId;
    }

    // No match!  We don't expect to get here, but if we do, just return to indicate no match.
    return UnknownID;
  }

  private static bool LoadChecksumDictionaries(string checksumFolderPath, out Dictionary<uint, uint>[]? checksumDictionaries) {
    checksumDictionaries = null;
    uint key, value;
    string filename = Path.Combine(checksumFolderPath, ChecksumFilename);

    if (!File.Exists(filename)) {
      Console.WriteLine("Could not find checksum dictionary at: " + filename);
      return false;
    }

    using FileStream stream = File.OpenRead(filename);
    using BinaryReader reader = new(stream);

    checksumDictionaries = new Dictionary<uint, uint>[2];

    for (int i = 0; i < ChecksumLimit; i++) {
      // Each table is stored as a UInt32 count followed by that many little-endian UInt32
      // key/value pairs. A later duplicate key overwrites an earlier one, and a truncated file
      // throws from ReadUInt32.
      int count = (int) reader.ReadUInt32();

      // Starting capacity only: 100 entries start at (100/4)+1 = 26, and the dictionary grows as
      // needed.
      if (count > 24) {
        checksumDictionaries[i] = new Dictionary<uint, uint>((count / 4) + 1);
      }
      else {
        checksumDictionaries[i] = new Dictionary<uint, uint>(7);
      }

      for (int j = 0; j < count; j++) {
        key = reader.ReadUInt32();
        value = reader.ReadUInt32();
        checksumDictionaries[i][key] = value;
      }
    }
    return true;
  }

  private static uint GetChecksum(int index, byte[] data, ref MyEnhancedMetaHeader header) {
    uint retVal = 0;

    if (index == 0) {
      // XOR checksum
      uint tempchecksum;

      // Four bytes are read per step, so the data length must be a multiple of 4, or the last
      // ToUInt32 throws.
      for (int i = 0; i < data.Length; i += 4) {
        tempchecksum = BitConverter.ToUInt32(data, i);
        retVal ^= tempchecksum;
      }
    }
    else if (index == 1) {
      // Additive checkum
      for (int i = 0; i < data.Length; i++) {
        // The byte sum wraps modulo 2^32.
        retVal += data[i];
      }
    }
    else if (index == 2) {
      retVal = (uint) (header.rclBoundLeft + header.rclBoundRight + header.rclBoundTop + header.rclBoundBottom) +
          header.nRecords + header.nBytes;
    }
    else {
      // If we get here, we've exceeded the maximum number of checksums and have fallen through.
      throw new System.Exception("Fell through checksum map");
    }

    return retVal;
  }

  /// <summary>
  /// Checks the enhanced metafile to verify that it has a record of type 70 (a comment record),
  /// which indicates the ID assignment.
  /// </summary>
  /// <param name="data"></param>
  /// <returns></returns>
  public static bool EnhancedHasComments(byte[] data) {
    // nRecords is at 0x34 and the header size is at 0x04, as in MyEnhancedMetaHeader. Each record
    // holds its type at +0 and its size at +4.
    uint nRecords = BitConverter.ToUInt32(data, 0x34);
    int iParam;
    int nIndex;

    // Skip to the first record - the header size is the offset to skip.
    iParam = (int) BitConverter.ToUInt32(data, 4);

    //now we do a for loop and iterate through all of the records.
    //Note that we start on the 2nd record since the 1st one is the metafile header
    for (int i = 1; i < nRecords; i++) {
      // Read the first part of the metafile header and then the second part.
      nIndex = (int) BitConverter.ToUInt32(data, iParam);

      iParam += 4;
      int nSize = (int) BitConverter.ToUInt32(data, iParam);

      // Together with the +4 above, this moves iParam forward by exactly nSize. With a 108-byte
      // header, a 12-byte first record puts the next one at 120.
      iParam += nSize - 4;

      if (nIndex == 70 /* EMR_GDICOMMENT - The only thing we're interested in */) {
        return true;
      }
    }

    // We fell through
    return false;
  }
}
