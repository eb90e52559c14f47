using System;
using System.IO;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// Bitmap file header information
    /// </summary>
    public class TitanBitmapFileHeader
    {
        /// <summary>
        /// 2 + 4 + 2 + 2 + 4 = 14 bytes, written in the same field order as Write.
        /// </summary>
        public const Int32 SizeInBytes = 14;

        /// <summary>
        /// the offset of the bitmap
        /// </summary>
        public UInt32 OffsetBits { get; set; }

        /// <summary>
        /// reserved
        /// </summary>
        public UInt16 Reserved1 { get; set; }

        /// <summary>
        /// reserved
        /// </summary>
        public UInt16 Reserved2 { get; set; }

        /// <summary>
        /// the size of the bitmap
        /// </summary>
        public UInt32 Size { get; set; }

        /// <summary>
        /// the type of bitmap
        /// </summary>
        public UInt16 Type { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public TitanBitmapFileHeader(TitanBitmapItem bitmapItem)
        {
            Type = 19778;
            // 54 is this 14-byte header plus a 40-byte info header, so Data here holds only the
            // pixel data without the info header.
            Size = (UInt32)(54 + bitmapItem.Data.Length);
            Reserved1 = 0;
            Reserved2 = 0;
            // The pixel offset counts from the start of the file, so the 14-byte header comes
            // before the offset the info header gives.
            OffsetBits = SizeInBytes + bitmapItem.LocalInfo.GetBitmapDataOffset();
        }

        /// <summary>
        /// another constructor
        /// </summary>
        public TitanBitmapFileHeader(byte[] buffer)
        {
            MemoryStream mem = new MemoryStream(buffer);
            BinaryReader br = new BinaryReader(mem);

            //read the attached bitmap info header
            TitanBitmapInfoHeader info = new TitanBitmapInfoHeader();

            info.Read(br);

            br.Close();
            mem.Close();

            Type = 19778;
            // Here the buffer starts with the info header, so only the 14-byte file header is
            // added. For example, a 1,000-byte buffer gives a size of 1,014.
            Size = (UInt32)(TitanBitmapFileHeader.SizeInBytes + buffer.Length);
            Reserved1 = 0;
            Reserved2 = 0;
            OffsetBits = TitanBitmapFileHeader.SizeInBytes + info.GetBitmapDataOffset();
        }

        /// <summary>
        /// write to file
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            // The type is written first, then the size, the two reserved fields and the offset.
            bw.Write(Type);
            bw.Write(Size);
            bw.Write(Reserved1);
            bw.Write(Reserved2);
            bw.Write(OffsetBits);
        }
    }
}
