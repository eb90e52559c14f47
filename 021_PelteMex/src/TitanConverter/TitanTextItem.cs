using System;
using System.Drawing;
using System.IO;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// Titan text item
    /// </summary>
    public class TitanTextItem : TitanItem
    {
        #region public properties

        /// <summary>
        /// the font for this item
        /// </summary>
        public TitanFont Font { get; set; }

        /// <summary>
        /// the text for this item
        /// </summary>
        public String Text { get; set; }

        /// <summary>
        /// the text alignment
        /// </summary>
        public StringAlignment HorizontalAlign { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// constructor
        /// </summary>
        public TitanTextItem()
        {
            Font = new TitanFont();
            HorizontalAlign = StringAlignment.Center;
        }

        /// <summary>
        /// read from file
        /// </summary>
        public override void Read(BinaryReader br, Int16 version)
        {
            // The shared header is read first, then the text bytes, and only then the font. The
            // font's character set is needed before the bytes can be decoded.
            Read(br, version, true);

            //BoundingBox.Width and Height are always zero-ed when reading text from .tbd
            Rectangle boundingBox = new Rectangle(BoundingBox.Location, BoundingBox.Size);
            // Stored text boxes carry no usable size; RecalculateViewCoordinates fills the width
            // and height in from text measurement.
            boundingBox.Width = 0;
            boundingBox.Height = 0;
            BoundingBox = boundingBox;

            byte[] rawTextBytes = TitanHelper.ReadStringData(br);

            //get the default label font
            Font.Read(br, version);

            //Get the decoded Unicode text
            Text = TitanHelper.GetUnicodeFromMultiByte(rawTextBytes, TitanHelper.GetCodePageFromCharSet(Font.CharacterSet));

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
        }

        /// <summary>
        /// write to file
        /// </summary>
        public override void Write(BinaryWriter bw, Int16 version)
        {
            // The type code is written by the item itself, since CreateAndRead expects it before
            // the shared header.
            bw.Write((int)TitanItemEnum.Text);       //text item enum
            base.Write(bw, version, true);
            // The text is written back with the string helper rather than encoded with the font's
            // code page, so the bytes can differ from the ones read.
            TitanHelper.WriteString(bw, Text);
            Font.Write(bw, version);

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
        }

        /// <summary>
        /// validate this item
        /// </summary>
        public override bool Validate(Int16 version, bool skipWarnings)
        {
            // Text items have no checks of their own beyond the shared flag check.
            bool result = true;
            return result & base.Validate(version, skipWarnings);
        }

        #endregion
    }
}
