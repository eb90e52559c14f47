using System.IO;

namespace PelteMex.TitanConverter
{
  /// <summary>
  /// Line item: base item data followed by a thickness value.
  /// </summary>
  public class TitanLineItem :TitanItem
  {
    public int Thickness { get; set; }

    public TitanLineItem()
    {
      // Default thickness for a new line when nothing is read.
      Thickness = 1100;
    }

    public override void Read(BinaryReader br, short version)
    {
      base.Read(br, version, true);

      Thickness = br.ReadInt32();
    }

    public override void Write(BinaryWriter bw, short version)
    {
      // Leading item type tag for a line, read by the caller rather than by Read.
      bw.Write((int)TitanItemEnum.Line);

      base.Write(bw, version, true);

      bw.Write(Thickness);
    }

    public override bool Validate(short version, bool skipWarnings)
    {
      bool rval = true;

      rval &= base.Validate(version, skipWarnings);

      // only validate thickness, line fill is checked in the base
      if ((Thickness % 2 == 1) && version < 106)
      {
        rval = false;
        TitanBoard.AddWarning("No support for dashed lines or borders");    // no support for this in TC10 or version bellow 106
      }

      return rval;
    }
  }
}
