/*
 * Represents one action attached to a button as a type code, an optional flag word and a raw byte
 * payload. Read and Write use the same order. The type is an int32. The flag word follows only
 * when UsesFlags returns true for that type and file version. The payload comes last, prefixed by
 * its length. The payload is often text converted through TitanHelper with a code page, and
 * ToString splits two-string payloads with GetTwoStringsFromDataBuffer. The flag constants are
 * masks over Flags, and several share a value (0x1), so a bit's meaning depends on ActionType.
 */
using System;
using System.Text;
using System.IO;

namespace PelteMex.TitanConverter
{
  public class TitanAction
  {
    #region Public Data and Enums

    /// <summary>
    /// Bit masks tested with HasFlag and changed with SetFlag; for example, ToString checks
    /// UseLabelBit on Speak and Type actions.
    /// </summary>
    public const int AppendSpaceBit = 0x4;
    public const int UseLabelBit = 0x2;
    public const int UseClearQueueBit = 0x1;

    public const int MaintainMessageDisplay = 0x1;

    public const int ReadTextOnly = 0x1;

    public const int PlayMovieInMessageDisplay = 0x1;
    public const int PlayMovieOnBoard = 0x2;

    public const int SuppressSpeech = 0x1;

    public const int UseRandom = 0x1;

    // bits 8-11
    public const int ComparisonTypeMask = 0xF00;
    /// <summary>
    /// Used with ComparisonTypeMask in GetComparisonType: for Flags 0x305, (0x305 &amp; 0xF00)
    /// &gt;&gt; 8 gives comparison type 3.
    /// </summary>
    public const int ComparisonTypeShift = 8;

    public const uint IgnoreSetProperties = 0xFFFFFFFF;

    /// <summary>
    /// The union of the three hidden bits below (0x2 | 0x4 | 0x8), so SetFlag(UseHiddenBits, false)
    /// clears all three at once.
    /// </summary>
    public const int UseHiddenBits = 0xe;
    public const int UseHiddenSetBit = 0x2;
    public const int UseHiddenUnsetBit = 0x4;
    public const int UseHiddenToggleBit = 0x8;

    /// <summary>
    /// The union of the three unselect bits below (0x20 | 0x40 | 0x80), laid out like the hidden
    /// group but four bits higher.
    /// </summary>
    public const int UseUnselectBits = 0xe0;
    public const int UseUnselectSetBit = 0x20;
    public const int UseUnselectUnsetBit = 0x40;
    public const int UseUnselectToggleBit = 0x80;

    public const int SaveChangesBit = 0x1;

    public const int UseCenterBit = 0x2;
    public const int UseOffsetBit = 0x4;

    public const int UseClearFileBit = 0x1;

    public const int CopyEverythingBit = 1 << 0;
    public const int AddPictureBit = 1 << 1;

    public const string MaintainOnMismatchIndicator = "&&";    // Token used to indicate maintain on mismatch when seen at the start of a 'Skipping phrase song' action string.
    public const string ExactMatchIndicator = "!!";            // Token used to indicate exact match when seen at the start of a 'Skipping phrase song' action string.

    public TitanActionEnum ActionType { get; set; }
    /// <summary>
    /// Raw payload bytes. Read assigns this only when the stored length is positive; otherwise the
    /// previous value is kept.
    /// </summary>
    public byte[] Data { get; set; }
    /// <summary>
    /// Persisted only when UsesFlags(version) is true; otherwise Read leaves it unchanged and Write
    /// omits it.
    /// </summary>
    public int Flags { get; set; }
    #endregion

    /// <summary>
    /// Leaves Flags at 0 and Data null until a payload is set or read.
    /// </summary>
    public TitanAction()
    {
      ActionType = TitanActionEnum.Unknown;
    }

    public TitanAction(TitanActionEnum actionType)
    {
      ActionType = actionType;
    }

    public TitanAction(TitanActionEnum actionType, string text)
      : this(actionType)
    {
      SetString(text);
    }

    /// <summary>
    /// Sets or clears every bit in actionFlag together, so a multi-bit mask such as UseUnselectBits
    /// can be cleared in one call.
    /// </summary>
    public void SetFlag(int actionFlag, bool setFlag)
    {
      if (setFlag)
        Flags |= actionFlag;
      else
        Flags &= ~actionFlag;
    }

    #region load and save data
    /// <summary>
    /// ActionType must be read first because UsesFlags decides from it whether a flag word follows
    /// in the stream.
    /// </summary>
    public void Read(BinaryReader br, short version)
    {
      ActionType = (TitanActionEnum)br.ReadInt32();

      if (UsesFlags(version))
        Flags = br.ReadInt32();

      // A length of zero or less means no payload bytes follow.
      int actionSize = br.ReadInt32();

      if (actionSize > 0)
      {
        Data = br.ReadBytes(actionSize);
      }
    }

    /// <summary>
    /// Mirrors Read exactly. A null or empty payload is written as length 0, which Read treats as
    /// "no payload".
    /// </summary>
    public void Write(BinaryWriter bw, short version)
    {
      bw.Write((int)ActionType);

      if (UsesFlags(version))
        bw.Write(Flags);

      if (Data == null || Data.Length == 0)
      {
        bw.Write(0);
        return;
      }

      bw.Write(Data.Length);
      bw.Write(Data);
    }
    #endregion

    public bool Validate(TitanButton button, short version, bool skipWarnings)
    {
      return true;
    }

    /// <summary>
    /// Any type whose numeric value is 132 or higher always carries flags. The listed types always
    /// carry flags. SetSprite/SetTarget, If/ElseIf and ShortcutSetting carry flags only from file
    /// versions 108, 106 and 105. For example, an If action at version 105 has no flag word read or
    /// written.
    /// </summary>
    public bool UsesFlags(short version)
    {
      bool rval = false;

      if ((int)ActionType >= 132)
      {
        return true;
      }

      switch (ActionType)
      {
        case TitanActionEnum.Speak:
        case TitanActionEnum.Type:
        case TitanActionEnum.ChangeBoard:
        case TitanActionEnum.Picture:
        case TitanActionEnum.PictureSpeech:
        case TitanActionEnum.PictureSound:
        case TitanActionEnum.PictureMovie:
        case TitanActionEnum.X10:
        case TitanActionEnum.PlayMovie:
        case TitanActionEnum.PreviewText:
        case TitanActionEnum.PreviewSpoken:
        case TitanActionEnum.AccessMethod:
        case TitanActionEnum.PopUpBoard:
        case TitanActionEnum.QuickTextToDisplay:
        case TitanActionEnum.ButtonDisplay:
        case TitanActionEnum.SpeakFile:
        case TitanActionEnum.Delay:
        case TitanActionEnum.QuickType:
        case TitanActionEnum.ChangeBoardForward:
        case TitanActionEnum.ChangeBoardBack:
        case TitanActionEnum.SetPicture:
        case TitanActionEnum.SetLabel:
        case TitanActionEnum.SetName:
        case TitanActionEnum.QuickPicture:
        case TitanActionEnum.CopyToQuickPicture:
        case TitanActionEnum.ReadWithHighlighting:
          rval = true;
          break;
        case TitanActionEnum.SetSprite:
        case TitanActionEnum.SetTarget:
          if (version >= 108)
            rval = true;
          break;
        case TitanActionEnum.If:
        case TitanActionEnum.ElseIf:
          if (version >= 106)
            rval = true;
          break;
        case TitanActionEnum.ShortcutSetting:
          if (version >= 105)
            rval = true;
          break;
      }

      return rval;
    }

    public string GetString()
    {
      return GetString(TitanHelper.CodePage);
    }

    public string GetString(int codePage)
    {
      return TitanHelper.GetUnicodeFromMultiByte(Data, codePage);
    }

    public void SetString(string text)
    {
      SetString(text, TitanHelper.CodePage);
    }

    public void SetString(string text, int codePage)
    {
      Data = TitanHelper.GetMultiByteFromUnicode(text, codePage);
    }

    /// <summary>
    /// Because the test is greater than zero, a flag word with bit 31 set is negative and returns
    /// false.
    /// </summary>
    public bool HasAnyFlag()
    {
      return (Flags > 0);
    }

    public bool HasFlag(int flagBit)
    {
      // True if any bit of flagBit is set. For example, HasFlag(UseHiddenBits) with Flags 0x4 is
      // true.
      return ((Flags & flagBit) > 0);
    }

    public TitanComparisonTypeEnum GetComparisonType()
    {
      return (TitanComparisonTypeEnum)((Flags & ComparisonTypeMask) >> ComparisonTypeShift);
    }

    /// <summary>
    /// Data must be non-null. The first string runs up to the first zero byte, or to the end if
    /// there is none. The second string starts after that zero byte and leaves off the final byte.
    /// For example, with 10 bytes and a zero at index 3, string1 is bytes 0–2 and string2 is bytes
    /// 4–8. If two or fewer bytes remain past the terminator, string2 is empty.
    /// </summary>
    private void GetTwoStringsFromDataBuffer(byte[] data, out string string1, out string string2)
    {
      Encoding encoding = TitanHelper.GetTitanEncoding(TitanHelper.CodePage);

      int endOfString1 = Array.IndexOf(data, (byte)0);
      if (endOfString1 < 0)
        endOfString1 = data.Length;
      string1 = encoding.GetString(data, 0, endOfString1);

      // not sure why there are two extra characters between the strings
      int remaining = data.Length - endOfString1 - 2;
      if (remaining > 0)
        string2 = encoding.GetString(data, endOfString1 + 1, remaining);
      else
        string2 = "";
    }

    /// <summary>
    /// Builds a short display line. If, ElseIf and AssignVariable show both payload strings
    /// separated by " ? ". Comment actions show their text. Speak and Type show "&lt;label&gt;"
    /// instead of their text when UseLabelBit is set, and all other types show only the type name.
    /// </summary>
    public override string ToString()
    {
      switch (ActionType)
      {
        case TitanActionEnum.If:
        case TitanActionEnum.ElseIf:
        {
          string string1, string2;

          GetTwoStringsFromDataBuffer(Data, out string1, out string2);

          return String.Format("{0}: {1} ? {2}", ActionType.ToString(), string1, string2);
        }

        case TitanActionEnum.AssignVariable:
        {
          string string1, string2;

          GetTwoStringsFromDataBuffer(Data, out string1, out string2);

          return String.Format("{0}: {1} ? {2}", ActionType.ToString(), string1, string2);
        }
        case TitanActionEnum.Comment:
          return String.Format("{0}: {1}", ActionType.ToString(), GetString());
        case TitanActionEnum.Speak:
        case TitanActionEnum.Type:
          if (HasFlag(UseLabelBit))
            return String.Format("{0}: <label>", ActionType.ToString());
          else
            return String.Format("{0}: {1}", ActionType.ToString(), GetString());
        default:
          return ActionType.ToString();
      }
    }
  }
}
