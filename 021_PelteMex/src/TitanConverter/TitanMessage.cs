/*
 * Holds message display settings and serializes them in one fixed layout: an int32 picture height,
 * four one-byte booleans, an int32 highlight time, then three more one-byte booleans. Write
 * follows Read field for field, and neither one checks the version argument.
 */
using System.IO;

namespace PelteMex.TitanConverter
{
  public class TitanMessage
  {
    public bool IsSelectable { get; set; }
    public bool UseSelectAll { get; set; }
    public bool UseSayAgain { get; set; }
    public int HighlightTime { get; set; }
    public bool UseSayFirst { get; set; }
    public bool UseSayWords { get; set; }
    public bool UseSayLetters { get; set; }
    public bool UseUniformLines { get; set; }
    public int PictureHeight { get; set; }
    
    public virtual void Read(BinaryReader br, short version)
    {
      PictureHeight = br.ReadInt32();
      // Any nonzero byte reads as true, so only 0x00 gives false.
      UseUniformLines = br.ReadByte() != 0x00;
      UseSayLetters = br.ReadByte() != 0x00;
      UseSayWords = br.ReadByte() != 0x00;
      UseSayFirst = br.ReadByte() != 0x00;
      HighlightTime = br.ReadInt32();
      UseSayAgain = br.ReadByte() != 0x00;
      UseSelectAll = br.ReadByte() != 0x00;
      IsSelectable = br.ReadByte() != 0x00;
    }

    /// <summary>
    /// The field order here must match Read exactly, or every later field in the stream is misread.
    /// </summary>
    public void Write(BinaryWriter bw, short version)
    {
      bw.Write(PictureHeight);
      TitanHelper.WriteBoolean(bw, UseUniformLines);
      TitanHelper.WriteBoolean(bw, UseSayLetters);
      TitanHelper.WriteBoolean(bw, UseSayWords);
      TitanHelper.WriteBoolean(bw, UseSayFirst);
      bw.Write(HighlightTime);
      TitanHelper.WriteBoolean(bw, UseSayAgain);
      TitanHelper.WriteBoolean(bw, UseSelectAll);
      TitanHelper.WriteBoolean(bw, IsSelectable);
    }
  }
}
