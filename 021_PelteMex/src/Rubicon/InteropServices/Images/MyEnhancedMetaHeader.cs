using System.Runtime.InteropServices;

namespace PelteMex.Rubicon.InteropServices.Images;

/// <summary>
/// Helper class implementing an enhanced metafile header.
/// </summary>
public struct MyEnhancedMetaHeader {
  /// <summary>
  /// With no StructLayout, the default sequential layout applies. The fields pack without gaps to
  /// 100 bytes, so reordering or inserting a field shifts every offset PtrToStructure reads.
  /// </summary>
  public uint iType; // (0x00) must be 0x00000001
  /// <summary>
  /// EnhancedHasComments reads this value at 0x04 as the offset of the first record after the
  /// header.
  /// </summary>
  public uint nSize; // (0x04) Size of record, in bytes. (108)
  public int rclBoundLeft; // (0x08)
  public int rclBoundTop; // (0x0C)
  public int rclBoundRight; // (0x10)
  public int rclBoundBottom; // (0x14) - Rectangle describing
  public int rclFrameLeft; // (0x18)	   the smallest rectangle that will include
  public int rclFrameTop; // (0x1C)	   all points drawn.
  public int rclFrameRight; // (0x20)
  public int rclFrameBottom; // (0x24)
  /// <summary>
  /// Compared against MetafileHelper.EnhancedSignature by IsEnhancedMetafile and
  /// GetEnhancedMetafileHeader.
  /// </summary>
  public uint dSignature; // (0x28) must be 0x464D4520 - In reversed order.
  public uint nVersion; // (0x2C) must be 0x00010000
  public uint nBytes; // (0x30) Size of file in bytes.

  /// <summary>
  /// EnhancedHasComments reads this same offset, 0x34, as the loop bound over records.
  /// </summary>
  public uint nRecords;
      // (0x34) Number of records in the metafile; includes EMR_HEADER, EMR_EOF and

  // all records in content portion of the file.
  public ushort nHandles; // (0x38) Number of metafile handles
  public ushort sReserved; // (0x3A) Must be 0
  public uint nDescription; // (0x3C) Number of 2-byte characters in .text.

  public uint offDescription;
      // (0x40) Offset to text string containing 2 null terminated strings

  // .text; one for the name and one for a description.

  public uint nPalEntries;
      // (0x44) Number of entries in the metafile system color table.
  // This is always 20 (the device has 20 reserved colors)
  public int szlDeviceX; // (0x48) Size of reference device, in pixels
  public int szlDeviceY; // (0x4C) Has no meaning in today's systems.
  public int szlMillimetersX; // (0x50) Size of referenced device, in millimeters
  public int szlMillimetersY; // (0x54) Has no meaning in today's systems.
  public uint cbPixelFormat;
      // (0x58) Number of bytes in the pixel format data.
  // This is zero if no pixel format is set for the metafile.
  public uint offPixelFormat;
      // (0x5C) Offset to pixel format. Must be 32-bit aligned.
  // This is zero if no pixel format is set for the metafile.
  public uint bOpenGL; // (0x60) This is set to 1 if the metafile contains OpenGL
  // commands and 0 otherwise.

  public MyEnhancedMetaHeader(int dummy) {
    iType = 0;
    nSize = 0;
    rclBoundLeft = 0;
    rclBoundTop = 0;
    rclBoundRight = 0;
    rclBoundBottom = 0;
    rclFrameLeft = 0;
    rclFrameTop = 0;
    rclFrameRight = 0;
    rclFrameBottom = 0;
    dSignature = 0;
    nVersion = 0;
    nBytes = 0;
    nRecords = 0;
    nHandles = 0;
    sReserved = 0;
    nDescription = 0;
    offDescription = 0;
    nPalEntries = 0;
    szlDeviceX = 0;
    szlDeviceY = 0;
    szlMillimetersX = 0;
    szlMillimetersY = 0;
    cbPixelFormat = 0;
    offPixelFormat = 0;
    bOpenGL = 0;
  }
}
