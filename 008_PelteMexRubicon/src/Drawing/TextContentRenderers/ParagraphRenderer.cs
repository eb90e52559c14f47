/*
 * Draws a range of a paragraph's lines from top to bottom and returns the y below the last drawn
 * line and its leading, along with the shapes. Lines are found by object reference, and a null
 * start or end means the first or last line. Each line is shifted right by the paragraph's own
 * line x, gets a bullet only when it is the paragraph's first line, and is filled in by
 * TextLineRenderer.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    internal static class ParagraphRenderer
    {
        public static (float, IEnumerable<IDrawShape>) Draw(Paragraph paragraph, AtomDC dc, RectangleF bounds, TextLine? startLine, TextLine? endLine, List<TextHighlightRange>? highlights)
        {
            int startIdx = startLine != null ? paragraph.Lines.IndexOf(startLine) : 0;
            int endIdx = endLine != null ? paragraph.Lines.IndexOf(endLine) : paragraph.Lines.Count - 1;

            // IndexOf gives -1 for a line not in this paragraph, and then no shapes and the
            // unchanged top are returned. A start after the end also returns bounds.Y and an empty
            // list, because the loop never runs.
            if (startIdx < 0 || endIdx < 0)
                return (bounds.Y, Array.Empty<IDrawShape>());

            var shapeData = new List<IDrawShape>();
            paragraph.OwningContent!.Paragraphs!.IndexOf(paragraph);

            /* Draw the rest of the paragraph */
            var lineBounds = bounds;
            // Each step adds the line's height, then ParaLeading after the paragraph's last line
            // or LineLeading otherwise. Example: two lines of height 12, LineLeading 2,
            // ParaLeading 6 and a top of 100 put the second line at 114 and return 132.
            for (int i = startIdx; i <= endIdx; i++)
            {
                float lineX = paragraph.CalculateLineX(paragraph.Lines[i]);

                lineBounds.X = bounds.X + lineX;
                // The test is against index 0, not startIdx, so a range starting mid-paragraph
                // draws no bullet. The bullet uses the text format at the line's first position.
                if (i == 0 && paragraph.Formatting.HasBullet)
                    DrawBullet(shapeData, paragraph, dc, lineBounds.X, lineBounds.Y, paragraph.Formatting.BulletChar, paragraph.TextFormatAt(paragraph.Lines[i].StartPositionOf()));
                TextLineRenderer.Draw(shapeData, paragraph.Lines[i], dc, lineBounds, highlights);

                lineBounds.Y += paragraph.Lines[i].GetHeight();

                if (i == paragraph.Lines.Count - 1)
                    lineBounds.Y += paragraph.Formatting.ParaLeading;
                else
                    lineBounds.Y += paragraph.Formatting.LineLeading;
            }

            return (lineBounds.Y, shapeData);
        }

        /// <summary>
        /// Example: a line x of 30 with HorzTabSize 24 puts the bullet at 6, while a line x of 10
        /// gives -14 and no bullet. The colour is used as is, without GetAdjustedColor.
        /// </summary>
        private static void DrawBullet(List<IDrawShape> shapeData, Paragraph paragraph, AtomDC dc, float x, float y, char bulletChar, TextFormatting textFormatting)
        {
            // Adjust the bullet to be the "tab" distance to the left of the text within the paragraph
            x -= paragraph.OwningContent!.HorzTabSize;

            // Avoid drawing the bullet outside the window
            if (x < 0)
                return;

            string bulletString = "" + bulletChar;
            // DrawString is static, so the ContentChunk type argument serves only to name the
            // generic class.
            ContentChunkRenderer<ContentChunk>.DrawString(
                shapeData,
                dc,
                bulletString,
                textFormatting.FontDescr,
                textFormatting.TheColor,
                x,
                y);
        }
    }
}
