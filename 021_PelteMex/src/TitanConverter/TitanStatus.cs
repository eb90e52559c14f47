using System;
using System.Drawing;
using System.IO;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// This is the Titan status settings for a button
    /// If the button is a symbolate, then it has a SymbolateInfo property
    /// If the button is a prediction or filename, then it has a ButtonNumber property
    /// </summary>
    public class TitanStatus
    {
        /// <summary>
        /// This is read and written only for Prediction and Filename buttons.
        /// </summary>
        public int ButtonNumber { get; set; }

        /// <summary>
        /// the text horizontal alignment
        /// </summary>
        public StringAlignment HorizontalAlign { get; set; }

        /// <summary>
        /// the font object
        /// </summary>
        public TitanFont Font { get; set; }

        /// <summary>
        /// the color for the text
        /// </summary>
        public uint Color { get; set; }

        /// <summary>
        /// If TitanButton is a symbolate button, then this property is set
        /// </summary>
        public TitanSymbolateInfo SymbolateInfo { get; set; }

        /// <summary>
        /// default constructor
        /// </summary>
        public TitanStatus()
        {
            Font = new TitanFont();

            HorizontalAlign = StringAlignment.Near;
        }

        /// <summary>
        /// read from disk
        /// </summary>
        public void Read(BinaryReader br, TitanButton currentButton, Int16 version)
        {
            Color = TitanHelper.ReadColor(br);
            Font.Read(br, version);

            Int32 alignInt = br.ReadInt32();

            // 0 maps to Near and 2 to Far; any other value becomes Center, and Write turns Center
            // into 1.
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

            // The tail of the status block depends on the button type, so the button type must
            // already be read.
            if ((currentButton.ButtonType == TitanButtonType.Prediction) || 
                (currentButton.ButtonType == TitanButtonType.Filename))
            {
                ButtonNumber = br.ReadInt32();
            }
            else if (currentButton.ButtonType == TitanButtonType.Symbolate)
            {
                SymbolateInfo = new TitanSymbolateInfo();
                SymbolateInfo.Read(br, version);
            }
        }

        /// <summary>
        /// write to disk
        /// </summary>
        public void Write(BinaryWriter bw, TitanButton currentButton, Int16 version)
        {
            TitanHelper.WriteColor(bw, Color);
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

            if ((currentButton.ButtonType == TitanButtonType.Prediction) || 
                (currentButton.ButtonType == TitanButtonType.Filename))
            {
                bw.Write(ButtonNumber);
            }
            else if (currentButton.ButtonType == TitanButtonType.Symbolate)
            {
                // SymbolateInfo is created only while reading a Symbolate status, so a status
                // built in code must set it before it is written.
                SymbolateInfo.Write(bw, version);
            }
        }
    }
}
