using System.Runtime.InteropServices;

namespace PelteMex.Rubicon.InteropServices.Images {
  /// <summary>
  /// Old-style metafile header. The .NET library doesn't appear to export one, so we have to have our own.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct MyClassicMetaHeader {
    /// <summary>
    /// The offsets follow the stored header, so the uint fields sit at unaligned offsets 0x06 and
    /// 0x0C. Sequential layout would move them.
    /// </summary>
    [FieldOffset(0x00)]
    public ushort mtType;
    [FieldOffset(0x02)]
    public ushort mtHeaderSize;
    [FieldOffset(0x04)]
    public ushort mtVersion;
    [FieldOffset(0x06)]
    public uint mtSize;
    [FieldOffset(0x0A)]
    public ushort mtNoObjects;
    [FieldOffset(0x0C)]
    public uint mtMaxRecord;
    [FieldOffset(0x10)]
    public ushort mtNoParameters;

    /// <summary>
    /// The argument is ignored. It only makes an explicit all-zero constructor possible.
    /// </summary>
    public MyClassicMetaHeader(int dummy) {
      mtType = 0;
      mtHeaderSize = 0;
      mtVersion = 0;
      mtSize = 0;
      mtNoObjects = 0;
      mtMaxRecord = 0;
      mtNoParameters = 0;
    }
  }
}
