/*
 * Holds two text positions and maps them to coordinates inside a message window, counting from the
 * window's StartLine. It fails, returning zeros, when the start position has no line.
 */
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;

namespace PelteMex.Atom
{
  public class TextRange
  {
    public TextPosition StartPos, EndPos;

    public TextRange(TextPosition startPos, TextPosition endPos)
    {
      StartPos = new TextPosition(startPos);
      EndPos = new TextPosition(endPos);
    }

    public bool GetXYs(MessageWindow mw, out float x1, out float y1, 
      out float x2, out float y2)
    {
      TextLine tl = mw.TextContent.LineFromPosition(StartPos);
      if (tl != null)
      {
        float Ht = tl.GetHeight();
        mw.TextContent.PositionToXY(mw.StartLine, StartPos, 
          out x1, out y1);
        mw.TextContent.PositionToXY(mw.StartLine, EndPos, out x2, out y2);
        x1++;
        // Both y values move down by the start line's height, even when the end position lies on
        // another line.
        y1 += Ht;
        y2 += Ht;
        return true;
      }
      x1 = y1 = x2 = y2 = 0;
      return false;
    }
  }
}
