/*
 * Handles bitmaps stored in the board format. TitanBitmapInfoHeader holds the 40-byte
 * device-independent bitmap header and reads and writes its fields in one fixed order.
 * TitanBitmapItem stores the base item fields, then a length that counts the header plus the pixel
 * bytes, then the header and the remaining bytes, and from version 115 a ushort ID. GetBmpBuffer
 * builds a complete in-memory .bmp by placing a TitanBitmapFileHeader, built from the item, in
 * front of the header and data.
 */
using System.Linq;
using System.IO;

namespace PelteMex.TitanConverter
{
  public class TitanBitmapInfoHeader
  {
    /// <summary>
    /// 40 is the total of the eleven fields in Read/Write order: seven 4-byte values, two 2-byte
    /// values and two more 4-byte values.
    /// </summary>
    public const int SizeInBytes = 40;

    public ushort Planes { set; get; }
    public uint Compression { set; get; }

    public int XPelsPerMeter { set; get; }
    public int YPelsPerMeter { set; get; }

    public uint ClrUsed { set; get; }
    public uint ClrImportant { set; get; }

    public uint Size { set; get; }
    public ushort BitCount { set; get; }
    public int Height { set; get; }
    public int Width { set; get; }
    public uint SizeImage { set; get; }
    public TitanBitmapInfoHeader()
    {
      Planes = 1;
      Compression = 0;
    }

    /// <summary>
    /// Returns the offset of the pixel bits measured from the start of the info header. It adds 12
    /// bytes for the three colour masks when BI_BITFIELDS is used at 16 or more bits per pixel,
    /// plus 4 bytes per palette entry. For example, Size 40, 8 bits and ClrUsed 0 gives 40 + 256 ×
    /// 4 = 1064.
    /// </summary>
    public uint GetBitmapDataOffset()
    {
      uint rval;

      // These overrides look weird to me for some of the Compression value (most notably, BI_RGB=0), but required to
      // produce an image that gets parsed correctly (via Gdiplus) by both the Titan 3.0.3.6- and 4.0.1.4+
      // converters.
      rval = Size;

      if (Compression == NativeMethods.BI_BITFIELDS && BitCount >= 16)
      {
        rval += 12;
      }

      // Titan versions 3.0.3.6- and 4.0.1.4+ don't follow the standard presence specification of the 
      // Color Table (https://learn.microsoft.com/en-us/windows/win32/gdi/bitmap-header-types) when constructing
      // a bitmap file, as overridden below.
      rval += GetPaletteColorCount() * 4;

      return rval;
    }

    /// <summary>
    /// For example, ClrUsed 0 with BitCount 4 gives 16 entries, while 24-bit images get 0 unless
    /// ClrUsed is set.
    /// </summary>
    public uint GetPaletteColorCount()
    {
      // Use override if given.
      uint rval = ClrUsed;

      // If no override provided, use defaults per widely-accepted Microsoft-defined metadata structure specification:
      // https://learn.microsoft.com/en-us/windows/win32/gdi/bitmap-header-types.
      if (rval == 0)
      {
        switch (BitCount)
        {
          case 1:
            rval = 2;
            break;
          case 4:
            rval = 16;
            break;
          case 8:
            rval = 256;
            break;
          default:
            rval = 0;
            break;
        }
      }

      return rval;
    }

    /// <summary>
    /// True when BitCount is below 16 or ClrUsed is positive; a 16-bit image with ClrUsed 0 gives
    /// false.
    /// </summary>
    public bool HasColormap()
    {
      bool rval = false;

      // Use Microsoft-defined specification.
      if (BitCount < 16)
      {
        rval = true;
      }

      // Use ClrUsed override from Titan, unless it's 0.
      if (ClrUsed > 0)
      {
        rval = true;
      }

      return rval;
    }

    /// <summary>
    /// The field order here must match Write and add up to SizeInBytes.
    /// </summary>
    public void Read(BinaryReader br)
    {
      Size = br.ReadUInt32();
      Width = br.ReadInt32();
      Height = br.ReadInt32();
      Planes = br.ReadUInt16();
      BitCount = br.ReadUInt16();
      Compression = br.ReadUInt32();
      SizeImage = br.ReadUInt32();
      XPelsPerMeter = br.ReadInt32();
      YPelsPerMeter = br.ReadInt32();
      ClrUsed = br.ReadUInt32();
      ClrImportant = br.ReadUInt32();
    }

    public void Write(BinaryWriter bw)
    {
      bw.Write(Size);
      bw.Write(Width);
      bw.Write(Height);
      bw.Write(Planes);
      bw.Write(BitCount);
      bw.Write(Compression);
      bw.Write(SizeImage);
      bw.Write(XPelsPerMeter);
      bw.Write(YPelsPerMeter);
      bw.Write(ClrUsed);
      bw.Write(ClrImportant);
    }
  }

  public class TitanBitmapItem :TitanItem
  {
    public ushort ID { set; get; }
    public byte[] Data { set; get; }
    public TitanBitmapInfoHeader LocalInfo { set; get; }

    public override void Read(BinaryReader br, short version)
    {
      base.Read(br, version, true);

      // The stored length includes the 40-byte header, so the header size is subtracted before
      // reading the pixel bytes. For example, 1104 means a 40-byte header plus 1064 bytes.
      int dataLength = br.ReadInt32();

      if (dataLength > 0)
      {
        LocalInfo = new TitanBitmapInfoHeader();
        LocalInfo.Read(br);
        dataLength -= TitanBitmapInfoHeader.SizeInBytes;
        Data = br.ReadBytes(dataLength);
      }

      // Files older than version 115 carry no ID, so it stays 0.
      if (version >= 115)
        ID = br.ReadUInt16();
    }

    public override void Write(BinaryWriter bw, short version)
    {
      // Writes the item type tag before the base fields; Read does not read this tag back.
      bw.Write((int)TitanItemEnum.Bitmap);

      base.Write(bw, version, true);

      // If either part is missing, a zero length is written, and Read then skips both the header
      // and the data.
      if (Data == null || LocalInfo == null)
        bw.Write(0);
      else
      {
        bw.Write(TitanBitmapInfoHeader.SizeInBytes + Data.Length);
        LocalInfo.Write(bw);
        bw.Write(Data);
      }

      if (version >= 115)
        bw.Write(ID);
    }

    /// <summary>
    /// Requires both Data and LocalInfo to be set. The buffer is sized to exactly the file header,
    /// the info header and the data.
    /// </summary>
    public byte[] GetBmpBuffer()
    {
      TitanBitmapFileHeader bitmapFileHeader = new TitanBitmapFileHeader(this);

      byte[] bmpBuffer = new byte[TitanBitmapFileHeader.SizeInBytes + TitanBitmapInfoHeader.SizeInBytes + Data.Length];
      MemoryStream bmpStream = new MemoryStream(bmpBuffer);
      BinaryWriter bw = new BinaryWriter(bmpStream);
      bitmapFileHeader.Write(bw);
      LocalInfo.Write(bw);
      bw.Write(Data);
      // Closing flushes the writer. The returned array stays usable because it is the stream's
      // backing buffer, not owned by the stream.
      bw.Close();
      bmpStream.Close();

      return bmpBuffer;
    }
  }
}
