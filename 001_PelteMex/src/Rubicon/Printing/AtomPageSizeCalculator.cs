/*
 * Computes print sizes and page layout for atoms. GetAtomPrintSize picks the size to print.
 * GetPageSize works out the paper size, orients it to the atom when asked, and validates margins.
 * It then applies preview scaling and one of three scaling modes, and writes the margins, page
 * size, clipped content size, translation and overflow flag into a PrintPageSizeInfo. The overall
 * scale comes back through an out parameter. Both AtomPrintDataGenerator and AtomPrintManager rely
 * on this.
 */
using System;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

using MWin = PelteMex.Atom.MainWindow;

namespace PelteMex.Rubicon.Printing
{
    public static class AtomPageSizeCalculator
    {
        /// <summary>
        /// Get print friendly atoms size.
        /// The atom's size will be resize depending on its scenes.
        /// </summary>
        /// <param name="atom"></param>
        /// <returns></returns>
        public static Size GetAtomPrintSize(PelteMex.Atom.Atom atom)
        {
            // A MainWindow prints its current page rather than the window itself, so the size
            // comes from CurrentPage; any other atom prints at its own Size.
            var page = atom as MWin;
            if (page != null)
            {
                return page.CurrentPage.Size;
            }
            return atom.Size;
        }

        /// <summary>
        /// Checks to see if margins set are too big. If they are, set to default value on all sides,
        /// which represents 1/2 inch
        /// </summary>
        /// <returns></returns>
        public static PageMargins ValidateMargin(AtomSizeF paperSize, PageMargins margins)
        {
            var marginClip = 0;

            // The margin is 50 (half an inch, per the constant) only when that paper side is over
            // 150; smaller paper gets no margin at all.
            int clipMargin(float pageSize)
            {
                const int maxMargin = 50; //1/2"
                return pageSize > 150 ? maxMargin : 0;
            }

            // Example: on 850x1100 paper with a horizontal total of 700, 700 exceeds 637.5, so the
            // margins are replaced by 50 on every side. Note that the horizontal test is strict,
            // while the vertical test also triggers on exact equality.
            if (margins.HorizontalTotal > 0.75 * paperSize.Width || margins.VerticalTotal >= 0.75 * paperSize.Height)
            {
                marginClip = clipMargin(paperSize.Width);
                var marginV = clipMargin(paperSize.Height);
                // One value comes from the paper height and the other from the paper width, and
                // each is passed twice in alternating positions.
                return new PageMargins(marginV, marginClip, marginV, marginClip);
            }
            return margins;
        }

        public static PrintPageSizeInfo GetPageSize(AtomSizeF atomSize, PagePrintOptions printOptions, PageMargins? margins = null)
        {
            var pageSizeInfo = new PrintPageSizeInfo();
            // The scale output is discarded here; callers of this overload only need the size
            // info.
            GetPageSize(atomSize, printOptions, pageSizeInfo, margins ?? PageMargins.Empty, out float s);
            return pageSizeInfo;
        }

        public static void GetPageSize(AtomSizeF atomSize, PagePrintOptions printOptions, PrintPageSizeInfo pageSizeInfo, PageMargins margins, out float printScale)
        {
            /*
            *      ~*~ NOTE this works when margins are set with relation to actual pagesize ~*~
            *   - Margins shame be relative to Paper Size (*0.75f) get biggest chunk
            *   general info ---> c# forums -> https://www.mibsoftware.com/userkit/docs/printingmargins.html
            *   safe-ish area is 0.75 of physical sheet size to prevent internal cutoff
            */

            var paperSize = printOptions.PaperSize != null
                ? new AtomSizeF(printOptions.PaperSize.Width, printOptions.PaperSize.Height)
                : atomSize;

            // The paper is oriented before margins are validated, so margin limits are checked
            // against the final width and height.
            paperSize = AdjustPageSize(printOptions.PageOrientation, atomSize, paperSize);

            pageSizeInfo.Margins = ValidateMargin(paperSize, margins);

            //tweak printable size by removing margins
            var contentSize = new AtomSizeF(paperSize.Width - pageSizeInfo.Margins.HorizontalTotal,
                paperSize.Height - pageSizeInfo.Margins.VerticalTotal);

            //apply preview size
            float previewScale = 1f;
            if (printOptions.PreviewSize != null)
            {
                // Uniform scale that fits the whole paper into the preview. Example: 850x1100
                // paper with a 425x1100 preview gives min(0.5, 1) = 0.5, and atom, paper and
                // content sizes are all halved.
                previewScale = System.Math.Min(printOptions.PreviewSize.Width / paperSize.Width,
                    printOptions.PreviewSize.Height / paperSize.Height);
                atomSize = new AtomSizeF(atomSize.Width * previewScale, atomSize.Height * previewScale);
                paperSize = new AtomSizeF(paperSize.Width * previewScale, paperSize.Height * previewScale);
                contentSize = new AtomSizeF(contentSize.Width * previewScale, contentSize.Height * previewScale);
            }


            var translation = new AtomPointF(0, 0);
            bool overflowsBounds = false;

            var effectivePrintScale = printOptions.PrintScale;

            switch (printOptions.PrintPageScaling)
            {
                // No scaling is applied; overflow allows one unit of slack. Example: a 751-wide
                // atom in 750 of content does not overflow, but a 752-wide one does.
                case PrintPageScaling.Actual:
                    overflowsBounds = atomSize.Width > contentSize.Width + 1f ||
                                      atomSize.Height > contentSize.Height + 1f;
                    break;
                
                case PrintPageScaling.Center:
                    // Centers the atom in the content area. Example: content 750x1000 and atom
                    // 800x600 give translation (-25, 200). With a left margin of 50, -25 is not
                    // below -51, so there is no overflow. Overflow is judged only against the left
                    // and top margins.
                    translation = new AtomPointF(((contentSize.Width - atomSize.Width) / 2),
                                            ((contentSize.Height - atomSize.Height) / 2));
                    
                    overflowsBounds = translation.X < -(pageSizeInfo.Margins.Left+1) || translation.Y < -(pageSizeInfo.Margins.Top+1);
                    break;
                case PrintPageScaling.Fit:
                    //vert.scale == hor.scale
                    var fitScale = Math.Min(contentSize.Width / atomSize.Width, contentSize.Height / atomSize.Height);
                    effectivePrintScale *= fitScale; //the PrintScale is a multiplier for any fit scaling
                    atomSize = new AtomSizeF(atomSize.Width * fitScale, atomSize.Height * fitScale);
                    break;
            }

            // In Actual and Center modes this is just the preview scale times PrintScale.
            printScale = previewScale * effectivePrintScale;

            //set info
            pageSizeInfo.PageSize = paperSize;
            //clip the content to the printable size
            pageSizeInfo.ContentSize = new AtomSizeF(Math.Min(atomSize.Width, contentSize.Width), Math.Min(atomSize.Height, contentSize.Height));;
            // The margins were not preview-scaled earlier, so they are scaled here before being
            // added to the centering offset, which is already in preview units.
            pageSizeInfo.Translation = new AtomPointF(translation.X + (pageSizeInfo.Margins.Left * previewScale),
                translation.Y + (pageSizeInfo.Margins.Top * previewScale));
            pageSizeInfo.OverflowsBounds = overflowsBounds;
        }

        /// <summary>
        /// Only PerPage reorients: an atom wider than tall gets the paper's long side as width.
        /// Example: 850x1100 paper with a 1200x800 atom becomes 1100x850. A square atom stays
        /// portrait, and every other orientation leaves the paper unchanged.
        /// </summary>
        private static AtomSizeF AdjustPageSize(PageOrientation pageOrientation, AtomSizeF atomSize, AtomSizeF paperSize)
        {
            if (pageOrientation == PageOrientation.PerPage)
            {
                var isLandscape = atomSize.Width > atomSize.Height;
                return isLandscape
                    ? new AtomSizeF(Math.Max(paperSize.Width, paperSize.Height), Math.Min(paperSize.Width, paperSize.Height))
                    : new AtomSizeF(Math.Min(paperSize.Width, paperSize.Height), Math.Max(paperSize.Width, paperSize.Height));
            }
            return paperSize;
        }
    }
}
