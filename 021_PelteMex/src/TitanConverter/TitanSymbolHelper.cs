/*
 * Reads one picture record from a binary stream: a UInt32 size, a type byte unless the record is a
 * thumbnail, and then that many data bytes. A "packmap" run-length buffer can be expanded into raw
 * bitmap bytes, and GetBmpBuffer places the bytes after a 54-byte header built by
 * TitanBitmapFileHeader.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace PelteMex.TitanConverter
{
    public class TitanSymbolHelper
    {
        public Int32 Size { get; set; }
        public TitanPictureEnum Type { get; set; }
        public byte[] Buffer { get; set; }
        public bool HasData { get { return Buffer != null; } }

        public static TitanSymbolHelper LoadSymbolHelper(BinaryReader br, bool isThumb)
        {
            TitanSymbolHelper help = new TitanSymbolHelper();
            help.Load(br, isThumb);
            return help;
        }
        public void Load(BinaryReader br, bool isThumb)
        {
            // A zero size ends the record at once and leaves Buffer null, so HasData is false.
            // Thumbnails carry no type byte and are always treated as bitmaps.
            Size = (Int32)br.ReadUInt32();
            if (Size == 0) { return; }
            if (isThumb)
            {
                Type = TitanPictureEnum.Bitmap;
            }
            else
            {
                Type = (TitanPictureEnum)br.ReadByte();
            }
            Buffer = br.ReadBytes(Size);
        }
        /// <summary>
        /// The buffer starts with the decoded length as an Int32, followed by control bytes. A
        /// control of 1–240 repeats the next byte that many times, 241–255 copies (control − 240)
        /// literal bytes, and 0 ends the data. Example: 5, 0x7F gives five 0x7F bytes, and 243, a,
        /// b, c gives a, b, c. Output past the declared length throws.
        /// </summary>
        public void ConvertPackmapToBitmap()
        {
            if (Type != TitanPictureEnum.Packmap) { return; }
            Int32 bitmapLength = BitConverter.ToInt32(Buffer, 0);
            byte[] packageBuffer = Buffer;
            byte[] bitmapBuffer = new byte[bitmapLength];

            int packageIndex = 4;
            int bitmapIndex = 0;
            byte control = packageBuffer[packageIndex++];
            while (control > 0)
            {
                byte count;
                if (control < 241)
                {
                    byte value = packageBuffer[packageIndex++];
                    if (bitmapIndex + control > bitmapLength)
                        throw new Exception("Packmap overflow (repeat)");
                    for (count = 0; count < control; count++)
                        bitmapBuffer[bitmapIndex++] = value;
                }
                else
                {
                    count = (byte)(control - 240);
                    if (bitmapIndex + count > bitmapLength)
                        throw new Exception("Packmap overflow (copy)");
                    for (int i = 0; i < count; i++)
                        bitmapBuffer[bitmapIndex++] = packageBuffer[packageIndex++];
                }
                control = packageBuffer[packageIndex++];
            }
            Buffer = bitmapBuffer;
            Type = TitanPictureEnum.Bitmap;
        }
        /// <summary>
        /// Expands a packmap first, then reserves 54 bytes, the size of a standard BMP file header
        /// plus info header, ahead of the pixel data.
        /// </summary>
        public byte[] GetBmpBuffer()
        {
            if (Type == TitanPictureEnum.Packmap) { ConvertPackmapToBitmap(); }
            TitanBitmapFileHeader h = new TitanBitmapFileHeader(Buffer);
            byte[] output = new byte[54 + Buffer.Length];
            MemoryStream ms = new MemoryStream(output);
            BinaryWriter bw = new BinaryWriter(ms);
            h.Write(bw);
            bw.Write(Buffer);
            bw.Close();
            ms.Close();
            return output;
        }
    }
}
