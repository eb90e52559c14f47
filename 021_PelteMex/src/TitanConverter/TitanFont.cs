using System.IO;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// The Titan font actually contains the font face name and the character set
    /// </summary>
    public class TitanFont
    {
        /// <summary>
        /// The font weight
        /// </summary>
        public int Weight { get; set; }

        /// <summary>
        /// The font size
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// The character set for this font
        /// </summary>
        public byte CharacterSet { get; set; }

        /// <summary>
        /// The font face name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// use strikeout
        /// </summary>
        public bool UseStrikeOut { get; set; }

        /// <summary>
        /// use underline
        /// </summary>
        public bool UseUnderline { get; set; }

        /// <summary>
        /// use italics
        /// </summary>
        public bool UseItalics { get; set; }

        /// <summary>
        /// use bold
        /// </summary>
        public bool UseBold
        {
            get
            {
                //if the weight is greater than 400, it's bold
                return (Weight > 400);
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public TitanFont()
        {
            Name = "Arial";
        }

        /// <summary>
        /// read from disk
        /// </summary>
        public void Read(BinaryReader br, short version)
        {
            // The face name comes first, then the character set, size, weight, and three one-byte
            // style flags, and Write keeps this order.
            Name = TitanHelper.ReadString(br);
            CharacterSet = br.ReadByte();
            Size = br.ReadInt32();
            Weight = br.ReadInt32();
            UseItalics = br.ReadByte() != 0;
            UseUnderline = br.ReadByte() != 0;
            UseStrikeOut = br.ReadByte() != 0;
        }

        /// <summary>
        /// write to disk
        /// </summary>
        public void Write(BinaryWriter bw, short version)
        {
            TitanHelper.WriteString(bw, Name);
            bw.Write(CharacterSet);
            bw.Write(Size);
            bw.Write(Weight);
            TitanHelper.WriteBoolean(bw, UseItalics);
            TitanHelper.WriteBoolean(bw, UseUnderline);
            TitanHelper.WriteBoolean(bw, UseStrikeOut);
        }
    }
}
