/*
 * Holds the layout settings of a symbolate button: label width mode, text placement, two
 * alignments, graphic size and four buffer values. TitanStatus creates and reads this block only
 * for buttons whose type is Symbolate, right after the status font and alignment. The block exists
 * in the stream only from version 110 on. For older versions Read consumes nothing and Write emits
 * nothing, so the constructor defaults stay in place. Alignments are stored as 32-bit codes: 0 is
 * Near, 2 is Far, and any other code is read as Center, which Write always stores as 1.
 */
using System;
using System.IO;
using System.Drawing;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// Titan symbolate settings
    /// </summary>
    public class TitanSymbolateInfo
    {
        /// <summary>
        /// use fixedwidth labels
        /// </summary>
        public bool UseFixedWidth { get; set; }

        /// <summary>
        /// wrap text below image
        /// </summary>
        public bool TextOnBottom { get; set; }

        /// <summary>
        /// the text alignment
        /// </summary>
        public StringAlignment HorizontalAlign { get; set; }

        /// <summary>
        /// the text vertical alignment
        /// </summary>
        public StringAlignment VerticalAlign { get; set; }

        /// <summary>
        /// The graphic height
        /// </summary>
        public int GraphicHeight { get; set; }

        /// <summary>
        /// the graphic width
        /// </summary>
        public int GraphicWidth { get; set; }

        /// <summary>
        /// the edge buffer
        /// </summary>
        public int EdgeBuffer { get; set; }

        /// <summary>
        /// the line buffer
        /// </summary>
        public int LineBuffer { get; set; }

        /// <summary>
        /// the horizontal buffer
        /// </summary>
        public int HorizontalBuffer { get; set; }

        /// <summary>
        /// the vertical buffer
        /// </summary>
        public int VerticalBuffer { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public TitanSymbolateInfo()
        {
            // These defaults remain in effect whenever the version is below 110, because Read then
            // leaves every property untouched.
            UseFixedWidth = false;
            TextOnBottom = true;
            HorizontalAlign = StringAlignment.Near;
            VerticalAlign = StringAlignment.Near;
            GraphicHeight = 75000; 
            GraphicWidth = 150000;
            EdgeBuffer = 10000;
            LineBuffer = 80000;
            HorizontalBuffer = 40000;
            VerticalBuffer = 10000;
        }

        /// <summary>
        /// read from disk
        /// </summary>
        public void Read(BinaryReader br, short version)
        {
            // Before version 110 the block is empty and nothing is read or written.
            if (version >= 110)
            {
                // Each flag is one byte, and any nonzero byte counts as true.
                UseFixedWidth = br.ReadByte() != 0;
                TextOnBottom = br.ReadByte() != 0;

                // An unexpected code such as 5 becomes Center and is written back as 1, so that
                // value does not survive a round trip byte for byte.
                Int32 alignInt = br.ReadInt32();

                if (alignInt == 0)
                {
                    HorizontalAlign = StringAlignment.Near;
                }
                else if (alignInt == 2)
                {
                    HorizontalAlign = StringAlignment.Far;
                }
                else
                {
                    HorizontalAlign = StringAlignment.Center;
                }

                //vertical align
                alignInt = br.ReadInt32();

                // The vertical alignment uses the same 0, 2 and other mapping as the horizontal
                // one.
                if (alignInt == 0)
                {
                    VerticalAlign = StringAlignment.Near;
                }
                else if (alignInt == 2)
                {
                    VerticalAlign = StringAlignment.Far;
                }
                else
                {
                    VerticalAlign = StringAlignment.Center;
                }

                // Six 32-bit values follow in a fixed order that Write must repeat exactly.
                GraphicHeight = br.ReadInt32();
                GraphicWidth = br.ReadInt32();
                EdgeBuffer = br.ReadInt32();
                LineBuffer = br.ReadInt32();
                HorizontalBuffer = br.ReadInt32();
                VerticalBuffer = br.ReadInt32();
            }
        }

        /// <summary>
        /// write to disk
        /// </summary>
        public void Write(BinaryWriter bw, short version)
        {
            // This mirrors the version gate in Read; writing nothing below 110 keeps the stream in
            // step with what a reader of that version expects.
            if (version < 110)
            {
                return;
            }

            // These two writes pair with the single-byte reads in Read.
            TitanHelper.WriteBoolean(bw, UseFixedWidth);
            TitanHelper.WriteBoolean(bw, TextOnBottom);

            // Center, and any other alignment value, is written as code 1.
            if (HorizontalAlign == StringAlignment.Near)
            {
                bw.Write((int)0);
            }
            else if (HorizontalAlign == StringAlignment.Far)
            {
                bw.Write((int)2);
            }
            else
            {
                bw.Write((int)1);
            }

            //vertical align
            if (VerticalAlign == StringAlignment.Near)
            {
                bw.Write((int)0);
            }
            else if (VerticalAlign == StringAlignment.Far)
            {
                bw.Write((int)2);
            }
            else
            {
                bw.Write((int)1);
            }

            // The order here must match Read, or every buffer value is read back into the wrong
            // property.
            bw.Write(GraphicHeight);
            bw.Write(GraphicWidth);
            bw.Write(EdgeBuffer);
            bw.Write(LineBuffer);
            bw.Write(HorizontalBuffer);
            bw.Write(VerticalBuffer);
        }
    }
}
