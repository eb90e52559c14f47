using System;
using System.IO;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// Titan metafile item
    /// </summary>
    public class TitanMetafileItem : TitanItem
    {
        #region public properties

        /// <summary>
        /// the library id
        /// </summary>
        public ushort ID { get; set; }

        /// <summary>
        /// the raw data
        /// </summary>
        public byte[] Data { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// read from file
        /// </summary>
        public override void Read(BinaryReader br, Int16 version)
        {
            Read(br, version, false);
            Int32 metafileLength = br.ReadInt32();

            // A length of zero or less leaves Data null, and Write then stores a length of 0.
            if (metafileLength > 0)
            {
                Data = br.ReadBytes(metafileLength);
            }

            // The library id comes after the data bytes.
            ID = br.ReadUInt16();
        }

        /// <summary>
        /// write to file
        /// </summary>
        public override void Write(BinaryWriter bw, Int16 version)
        {
            // Metafiles store no colour, so false is passed to match Read.
            bw.Write((int)TitanItemEnum.Metafile);   //metafile enumeration value
            base.Write(bw, version, false);

            if (Data == null)
            {
                bw.Write((int)0);
            }
            else
            {
                bw.Write(Data.Length);
                bw.Write(Data);
            }

            bw.Write(ID);
        }

        #endregion
    }
}
