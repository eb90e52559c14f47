/*
 * Describes one library symbol: its ID, two 64-bit category masks, three helper records
 * (thumbnail, colour and mono) and one label per language. LoadSymbol creates a symbol and fills
 * it through Load in stream order. Labels are decoded through the static TheLibrary, which the
 * TitanLibrary constructor sets, so a library must exist before any symbol loads.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PelteMex.TitanConverter
{
  public class TitanSymbol
  {
    public ushort ID { set; get; }
    public UInt64 Category1 { set; get; }
    public UInt64 Category2 { set; get; }
    public TitanSymbolHelper ThumbSymbolHelper { set; get; }
    public TitanSymbolHelper ColorSymbolHelper { set; get; }
    public TitanSymbolHelper MonoSymbolHelper { set; get; }
    public List<string> LabelList { set; get; }

    public static TitanLibrary TheLibrary { set; get; }

    public static TitanSymbol LoadSymbol(BinaryReader br)
    {
      TitanSymbol titanSymbol = new TitanSymbol();

      titanSymbol.Load(br);

      return titanSymbol;
    }

    public TitanSymbol()
    {
      LabelList = new List<string>();
    }

    public void Load(BinaryReader br)
    {
      ID = br.ReadUInt16();
      Category1 = br.ReadUInt64();
      Category2 = br.ReadUInt64();

      ThumbSymbolHelper = TitanSymbolHelper.LoadSymbolHelper(br, true);
      ColorSymbolHelper = TitanSymbolHelper.LoadSymbolHelper(br, false);
      MonoSymbolHelper = TitanSymbolHelper.LoadSymbolHelper(br, false);

      // A zero value means the record has no label block and LabelList stays empty.
      uint labelsPresent = br.ReadUInt32();
      if (labelsPresent > 0)
      {
        // read a block of labels
        int language = 0;
        // The position of each label is also its language index, so the first label is decoded as
        // language 0, the next as language 1, and so on.
        int labelCount = br.ReadUInt16();
        while (language < labelCount)
        {
          // read a label
          ushort nextMultiByteSize = br.ReadUInt16();
          // The stored size counts a trailing terminator byte, which is read separately and
          // dropped. For example, size 6 gives 5 text bytes; size 0 asks ReadBytes for −1 bytes
          // and throws.
          byte[] multiByteText = br.ReadBytes(nextMultiByteSize - 1);
          br.ReadByte();

          // Need to use language to get multibyte text using codepage
          string unicodeText = TheLibrary.ConvertMultiByteToUnicode(multiByteText, language);

          LabelList.Add(unicodeText);

          ++language;
        }
      }
    }
  }
}
