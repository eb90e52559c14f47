/*
 * Explicit offsets lay out the 22-byte placeable header, in the same field order that
 * GetDataFromMetafile writes ahead of placeable WMF bits.
 */
using System.Runtime.InteropServices;

namespace PelteMex.Rubicon.InteropServices.Images;

/// <summary>
/// Placeable metafile header that precedes a classic metafile.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal struct MyPlaceableMetaHeader {
  [FieldOffset(0x00)]
  public uint dwKey;
  [FieldOffset(0x04)]
  public short sHandle;
  [FieldOffset(0x06)]
  public short sLeft;
  [FieldOffset(0x08)]
  public short sTop;
  [FieldOffset(0x0A)]
  public short sRight;
  [FieldOffset(0x0C)]
  public short sBottom;
  [FieldOffset(0x0E)]
  public ushort wInch;
  [FieldOffset(0x10)]
  public uint dwReserved;
  /// <summary>
  /// Ends the layout at 0x16. GetDataFromMetafile fills this field with the XOR of the ten 16-bit
  /// words before it.
  /// </summary>
  [FieldOffset(0x14)]
  public ushort wChecksum;

  /// <summary>
  /// The argument is ignored. Only dwKey and wInch get non-zero values, so the checksum stays zero
  /// until it is computed.
  /// </summary>
  public MyPlaceableMetaHeader(int dummy) {
    dwKey = 0x9AC6CDD7;
    sHandle = 0;
    sLeft = 0;
    sTop = 0;
    sRight = 0;
    sBottom = 0;
    wInch = 288;
    dwReserved = 0;
    wChecksum = 0;
  }
}
