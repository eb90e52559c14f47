/*
 * Splits a board whose content is too large into a grid of page-sized tiles, or picks the smallest
 * single sheet that holds it. ComputePlan tries each candidate page size and orientation. For each
 * one, BuildPlan cuts the board's extent along x and y (ComputeCuts), places each top-level button
 * in the grid cell holding its centre, and keeps only the non-empty cells as tiles. IsBetterPlan
 * then chooses among these plans. Split turns a plan into one new board per tile, each carrying
 * the buttons whose top-most ancestor belongs to that tile.
 */
using PelteMex.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PelteMex.TitanConverter
{
    public static class BoardPaginator
    {
        /// <summary>
        /// Passing this key to ComputePlan tries every size in AutoCandidatePageSizes.
        /// </summary>
        public const String AutoPageSizeKey = "Auto";
        public const String AutoPrinterFriendlyPageSizeKey = "AutoPrinterFriendly";
        private static readonly IReadOnlyDictionary<String, PageSize> PaperSizes = PageSize.PrintablePaperSizes;
        /// <summary>
        /// Candidates are tried in this order, and IsBetterPlan only replaces the best plan on a
        /// strict improvement, so on a full tie the earlier size wins.
        /// </summary>
        private static readonly String[] AutoCandidatePageSizes = { "A8", "A7", "A6", "A5", "Letter",
            "Legal", "A4", "A3", "Ledger", "A2", "A1", "A0" };
        private static readonly String[] PrinterFriendlyCandidatePageSizes = { "A5", "Letter", "Legal",
            "A4", "A3", "Ledger" };

        /// <summary>
        /// Accepts either auto key exactly, case-sensitively, or any key in the printable paper
        /// table; null is rejected without a lookup.
        /// </summary>
        public static Boolean IsSupportedTargetPageSize(String targetPageSize)
        {
            return targetPageSize == AutoPageSizeKey ||
                targetPageSize == AutoPrinterFriendlyPageSizeKey || 
                (targetPageSize != null && PaperSizes.ContainsKey(targetPageSize));
        }

        /// <summary>
        /// Always returns a plan, never null. A null board, an empty extent or a board without
        /// top-level buttons gives a plan with ShouldDivide false and no tiles.
        /// </summary>
        public static PaginationPlan ComputePlan(TitanBoard board, String targetPageSize, Int32 orientationMode)
        {
            if (board == null)
            {
                return NoDivision();
            }

            List<TitanButton> top_level = GetTopLevelButtons(board);
            Rectangle extent = GetBoardExtent(board, top_level);

            if (extent.Width <= 0 || extent.Height <= 0 || top_level.Count == 0)
            {
                return NoDivision();
            }

            PaginationPlan best =
                SelectBestPlan(board, top_level, extent, targetPageSize, orientationMode);
            // SelectBestPlan returns null when no candidate sheet resolves to a positive size, for
            // example when an explicit target key is not in the paper table.
            return best ?? NoDivision();
        }

        /// <summary>
        /// Returns null when there is no background button, no positive required size, or no listed
        /// paper size large enough.
        /// </summary>
        public static PaginationPlan FitSingleSheet(TitanBoard board)
        {
            if (board == null || board.BackgroundButton == null)
            {
                return null;
            }

            List<TitanButton> top_level = GetTopLevelButtons(board);
            Rectangle occupied = UnionOf(top_level);
            Rectangle consumable = board.BackgroundButton.ViewBoundingBox;

            Boolean has_content = occupied.Width > 0 && occupied.Height > 0;
            // Required size is measured from the origin to the far edge of the content, not just
            // the content's own size. For example, content spanning x 3 to 10 needs a width of 10.
            // With no content, the background's size is used instead.
            Int32 required_width = has_content ? occupied.Right : consumable.Width;
            Int32 required_height = has_content ? occupied.Bottom : consumable.Height;

            if (required_width <= 0 || required_height <= 0)
            {
                return null;
            }

            // A square requirement counts as portrait.
            Boolean landscape = required_width > required_height;
            Size sheet;
            String page_key = SmallestContainingSheet(
                required_width, required_height, landscape, out sheet);
            if (page_key == null)
            {
                return null;
            }

            return new PaginationPlan
            {
                ShouldDivide = false,
                PageSizeKey = page_key,
                PageSizeName = GetPageSizeName(page_key),
                Landscape = landscape,
                SheetSize = sheet
            };
        }

        /// <summary>
        /// Picks the listed paper with the smallest area that holds both dimensions in the given
        /// orientation. The out sheet is Size.Empty when the result is null, and an equal-area
        /// later key does not replace an earlier one.
        /// </summary>
        private static String SmallestContainingSheet(
            Int32 required_width, Int32 required_height, Boolean landscape, out Size sheet)
        {
            String chosen = null;
            Size chosen_sheet = Size.Empty;
            Int64 smallest_area = Int64.MaxValue;

            foreach (String key in PaperSizes.Keys)
            {
                Size size = ResolveSheetSize(key, landscape);
                if (size.Width <= 0 || size.Height <= 0)
                {
                    continue;
                }

                if (required_width <= size.Width && required_height <= size.Height)
                {
                    Int64 area = (Int64)size.Width * size.Height;
                    if (area < smallest_area)
                    {
                        smallest_area = area;
                        chosen = key;
                        chosen_sheet = size;
                    }
                }
            }

            sheet = chosen_sheet;
            return chosen;
        }

        private static PaginationPlan NoDivision()
        {
            return new PaginationPlan { ShouldDivide = false };
        }

        /// <summary>
        /// Returns the best plan over all page-size and orientation pairs, or null when no pair
        /// yields a plan.
        /// </summary>
        private static PaginationPlan SelectBestPlan(TitanBoard board, List<TitanButton> top_level,
            Rectangle extent, String target_page_size, Int32 orientation_mode)
        {
            IEnumerable<String> candidates = ResolvePageSizeCandidates(target_page_size);
            Boolean[] orientations = GetOrientationCandidates(orientation_mode, board);

            PaginationPlan best = null;
            foreach (String page_key in candidates)
            {
                foreach (Boolean landscape in orientations)
                {
                    PaginationPlan plan = BuildPlan(top_level, extent, page_key, landscape);
                    if (plan == null)
                    {
                        continue;
                    }

                    if (best == null || IsBetterPlan(plan, best))
                    {
                        best = plan;
                    }
                }
            }

            return best;
        }

        /// <summary>
        /// An exact paper key restricts the search to that size. The printer-friendly key is
        /// matched ignoring case, unlike IsSupportedTargetPageSize. Anything else, including null
        /// or "Auto", falls back to the full auto list.
        /// </summary>
        private static IEnumerable<String> ResolvePageSizeCandidates(String target_page_size)
        {
            if (!String.IsNullOrEmpty(target_page_size) && PaperSizes.ContainsKey(target_page_size))
            {
                return new[] { target_page_size };
            }

            if (String.Equals(target_page_size, AutoPrinterFriendlyPageSizeKey,
                StringComparison.OrdinalIgnoreCase))
            {
                return PrinterFriendlyCandidatePageSizes;
            }

            return AutoCandidatePageSizes;
        }

        /// <summary>
        /// Mode 1 tries only portrait and mode 2 only landscape. Any other value uses the board's
        /// own orientation if it has one, and otherwise tries portrait then landscape.
        /// </summary>
        private static Boolean[] GetOrientationCandidates(Int32 orientation_mode, TitanBoard board)
        {
            switch (orientation_mode)
            {
                case 1:
                    return new[] { false };
                case 2:
                    return new[] { true };
                default:
                    return board != null && board.HasOrientation
                        ? new[] { board.IsLandscape }
                        : new[] { false, true };
            }
        }

        /// <summary>
        /// Returns an empty list, never null, unless the plan says to divide; otherwise the boards
        /// come back in the plan's row-major tile order.
        /// </summary>
        public static List<TitanBoard> Split(TitanBoard board, PaginationPlan plan)
        {
            List<TitanBoard> boards = new List<TitanBoard>();
            if (board == null || plan == null || !plan.ShouldDivide)
            {
                return boards;
            }

            foreach (PaginationTile tile in plan.Tiles)
            {
                boards.Add(BuildSyntheticBoard(board, plan, tile));
            }

            return boards;
        }

        /// <summary>
        /// Returns null when the page key does not resolve to a positive sheet, which
        /// SelectBestPlan skips.
        /// </summary>
        private static PaginationPlan BuildPlan(List<TitanButton> top_level, Rectangle extent,
            String page_key, Boolean landscape)
        {
            Size sheet = ResolveSheetSize(page_key, landscape);
            if (sheet.Width <= 0 || sheet.Height <= 0)
            {
                return null;
            }

            // Cuts along x use button horizontal spans and the sheet width, and cuts along y use
            // vertical spans and the sheet height; n cuts bound n minus 1 columns or rows.
            List<Int32> x_cuts = ComputeCuts(ProjectIntervals(top_level, true),
                extent.Left, extent.Right, sheet.Width);
            List<Int32> y_cuts = ComputeCuts(ProjectIntervals(top_level, false),
                extent.Top, extent.Bottom, sheet.Height);

            PaginationPlan plan = new PaginationPlan
            {
                PageSizeKey = page_key,
                PageSizeName = GetPageSizeName(page_key),
                Landscape = landscape,
                SheetSize = sheet,
                Columns = x_cuts.Count - 1,
                Rows = y_cuts.Count - 1,
            };

            PaginationTile[,] grid = BuildGrid(x_cuts, y_cuts);
            AssignButtons(grid, top_level, x_cuts, y_cuts);
            CollectNonEmptyTiles(plan, grid, sheet);
            // Division is needed only when content lands in more than one tile; one non-empty tile
            // means the board fits as is, even if that tile overflows.
            plan.ShouldDivide = plan.Tiles.Count > 1;
            return plan;
        }

        /// <summary>
        /// Cell [row, column] covers the area between neighbouring cuts, so the grid is indexed row
        /// first.
        /// </summary>
        private static PaginationTile[,] BuildGrid(List<Int32> x_cuts, List<Int32> y_cuts)
        {
            Int32 columns = x_cuts.Count - 1;
            Int32 rows = y_cuts.Count - 1;
            PaginationTile[,] grid = new PaginationTile[rows, columns];

            for (Int32 row = 0; row < rows; row++)
            {
                for (Int32 column = 0; column < columns; column++)
                {
                    grid[row, column] = new PaginationTile
                    {
                        Row = row,
                        Column = column,
                        Region = Rectangle.FromLTRB(x_cuts[column], y_cuts[row],
                            x_cuts[column + 1], y_cuts[row + 1]),
                    };
                }
            }

            return grid;
        }

        /// <summary>
        /// Each top-level button goes to exactly one cell, chosen by its centre alone, so a button
        /// can extend past its cell's region.
        /// </summary>
        private static void AssignButtons(PaginationTile[,] grid, List<TitanButton> top_level,
            List<Int32> x_cuts, List<Int32> y_cuts)
        {
            foreach (TitanButton button in top_level)
            {
                Rectangle bounds = button.ViewBoundingBox;
                // Integer division truncates; a box at x 5 with width 3 has its centre at 6.
                Int32 center_x = bounds.Left + (bounds.Width / 2);
                Int32 center_y = bounds.Top + (bounds.Height / 2);

                Int32 column = SegmentIndex(x_cuts, center_x);
                Int32 row = SegmentIndex(y_cuts, center_y);
                grid[row, column].Buttons.Add(button);
            }
        }

        /// <summary>
        /// Adds non-empty cells to the plan in row-major order and counts those whose buttons
        /// together are wider or taller than the sheet.
        /// </summary>
        private static void CollectNonEmptyTiles(PaginationPlan plan, PaginationTile[,] grid, Size sheet)
        {
            Int32 rows = grid.GetLength(0);
            Int32 columns = grid.GetLength(1);

            for (Int32 row = 0; row < rows; row++)
            {
                for (Int32 column = 0; column < columns; column++)
                {
                    PaginationTile tile = grid[row, column];
                    if (tile.Buttons.Count == 0)
                    {
                        continue;
                    }

                    Rectangle content = UnionOf(tile.Buttons);
                    // Only the size of the buttons' union is compared with the sheet, not where it
                    // sits in the cell.
                    tile.Overflows = content.Width > sheet.Width || content.Height > sheet.Height;
                    if (tile.Overflows)
                    {
                        plan.OverflowTileCount++;
                    }

                    plan.Tiles.Add(tile);
                }
            }
        }

        /// <summary>
        /// Prefers fewer overflowing tiles, then fewer tiles, then less total paper area (tile
        /// count times sheet area); returns false on a full tie, so the current best stays.
        /// </summary>
        private static Boolean IsBetterPlan(PaginationPlan candidate, PaginationPlan best)
        {
            if (candidate.OverflowTileCount != best.OverflowTileCount)
            {
                return candidate.OverflowTileCount < best.OverflowTileCount;
            }
            if (candidate.Tiles.Count != best.Tiles.Count)
            {
                return candidate.Tiles.Count < best.Tiles.Count;
            }

            // Int64 keeps the product from overflowing before the comparison.
            Int64 candidate_area = (Int64)candidate.Tiles.Count * candidate.SheetSize.Width * candidate.SheetSize.Height;
            Int64 best_area = (Int64)best.Tiles.Count * best.SheetSize.Width * best.SheetSize.Height;
            return candidate_area < best_area;
        }

        /// <summary>
        /// Returns increasing cut positions from axisMin to axisMax, each no more than maxLen past
        /// the previous one, moved back to the start of any button cluster the cut would fall
        /// inside. For example, with range 0 to 25, maxLen 10 and a cluster 8 to 14, the cuts are
        /// 0, 8, 18, 25.
        /// </summary>
        private static List<Int32> ComputeCuts(List<Int32[]> intervals, 
            Int32 axisMin, Int32 axisMax, Int32 maxLen)
        {
            List<Int32> cuts = new List<Int32> { axisMin };
            // An empty or inverted range still gets one segment, one unit wide, so BuildGrid has
            // at least one cell on this axis.
            if (axisMax <= axisMin)
            {
                cuts.Add(axisMin + 1);
                return cuts;
            }

            List<Int32[]> clusters = MergeIntervals(intervals);

            // Keeps cutting while more than a page remains past the last cut; the final segment,
            // at most maxLen long, ends at axisMax.
            Int32 s = axisMin;
            while (axisMax - s > maxLen)
            {
                Int32 target = s + maxLen;
                Int32 p = DetermineNextCut(clusters, s, target);
                if (p >= axisMax)
                {
                    break;
                }

                cuts.Add(p);
                s = p;
            }
            cuts.Add(axisMax);
            return cuts;
        }

        /// <summary>
        /// Cuts at the target unless the target falls inside a cluster that starts after s, in
        /// which case it cuts at that cluster's start. A cluster that starts at or before s is
        /// longer than the page from s on, so it is cut through at the target. The result is always
        /// greater than s, so ComputeCuts keeps moving forward.
        /// </summary>
        private static Int32 DetermineNextCut(List<Int32[]> clusters, Int32 s, Int32 target)
        {
            Int32 index = FindStraddlingClusterIndex(clusters, target);
            Int32 snappedCut;
            if (index < 0)
            {
                snappedCut = target;
            }
            else if (clusters[index][0] > s)
            {
                snappedCut = clusters[index][0];
            }
            else
            {
                snappedCut = target;
            }

            if (snappedCut > s)
            {
                return snappedCut;
            }
            return target;
        }

        /// <summary>
        /// Only a strictly interior target counts as straddling; a target exactly on a cluster edge
        /// returns -1.
        /// </summary>
        private static Int32 FindStraddlingClusterIndex(List<Int32[]> clusters, Int32 target)
        {
            for (Int32 i = 0; i < clusters.Count; i++)
            {
                if (clusters[i][0] < target && target < clusters[i][1])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Zero-width or inverted spans become one unit long, so every button takes part in
        /// clustering.
        /// </summary>
        private static List<Int32[]> ProjectIntervals(List<TitanButton> buttons, Boolean horizontal)
        {
            return buttons.Select(button => {
                Rectangle bounds = button.ViewBoundingBox;
                Int32 start = horizontal ? bounds.Left : bounds.Top;
                Int32 end = horizontal ? bounds.Right : bounds.Bottom;
                if (end <= start)
                {
                    end = start + 1;
                }
                return new[] { start, end };
            }).ToList();
        }

        /// <summary>
        /// Merges overlapping spans after sorting by start; spans that only touch stay separate,
        /// for example 0-5, 3-9 and 9-12 become 0-9 and 9-12.
        /// </summary>
        private static List<Int32[]> MergeIntervals(List<Int32[]> intervals)
        {
            List<Int32[]> clusters = new List<Int32[]>();
            if (intervals.Count == 0)
            {
                return clusters;
            }

            List<Int32[]> sorted = intervals.OrderBy(i => i[0]).ToList();
            Int32[] current = new[] { sorted[0][0], sorted[0][1] };

            for (Int32 i = 1; i < sorted.Count; i++)
            {
                Int32[] candidate = sorted[i];
                // A strict comparison keeps touching clusters apart, so their shared edge is a
                // valid cut point.
                if (candidate[0] < current[1])
                {
                    current[1] = Math.Max(current[1], candidate[1]);
                }
                else
                {
                    clusters.Add(current);
                    current = new[] { candidate[0], candidate[1] };
                }
            }

            clusters.Add(current);
            return clusters;
        }

        /// <summary>
        /// Segment i covers cuts[i] up to but not including cuts[i+1], except the last segment,
        /// which also includes its end. For example, with cuts 0, 8, 18, 25, the value 8 gives 1
        /// and 25 gives 2.
        /// </summary>
        private static Int32 SegmentIndex(List<Int32> cuts, Int32 value)
        {
            for (Int32 i = 0; i < cuts.Count - 1; i++)
            {
                Boolean isLast = i == cuts.Count - 2;
                if (value >= cuts[i])
                {
                    if (value < cuts[i + 1] || (isLast && value <= cuts[i + 1]))
                    {
                        return i;
                    }
                }
            }

            // Values outside all segments are clamped: above the range to the last segment, below
            // it to the first; with the cuts above, 30 gives 2 and -3 gives 0.
            return value >= cuts[0] ? cuts.Count - 2 : 0;
        }

        /// <summary>
        /// Builds one page board: orientation comes from the plan, a new background sized to the
        /// sheet keeps the original background's style fields, and the button list is filtered to
        /// the tile.
        /// </summary>
        private static TitanBoard BuildSyntheticBoard(TitanBoard board, PaginationPlan plan, PaginationTile tile)
        {
            TitanBoard board_copy = new TitanBoard
            {
                Version = board.Version,
                IsLandscape = plan.Landscape,
                HasOrientation = true,
                InInches = board.InInches,
                GapX = board.GapX,
                GapY = board.GapY,
                GridSize = board.GridSize,
                IsPopup = board.IsPopup,
                HasPreviewDisplay = board.HasPreviewDisplay,
                HasQuickMode = board.HasQuickMode,
                HasQuickPicture = board.HasQuickPicture,
                MacroList = board.MacroList,
                FullPath = BuildTilePath(board.FullPath, tile.Row, tile.Column),
            };

            // When the source has no background, the copy uses default type and zero colours and
            // thickness.
            TitanButton background = board.BackgroundButton;
            TitanButton background_copy = new TitanButton
            {
                ButtonType = background != null ? background.ButtonType : default(TitanButtonType),
                BodyColor = background != null ? background.BodyColor : 0,
                BorderColor = background != null ? background.BorderColor : 0,
                Thickness = background != null ? background.Thickness : 0,
                ViewBoundingBox = new Rectangle(0, 0, plan.SheetSize.Width, plan.SheetSize.Height),
            };
            // The document box is derived from the view box by dividing by TitanBoard.Scale.
            background_copy.BoundingBox = ViewToDocument(background_copy.ViewBoundingBox);
            board_copy.BackgroundButton = background_copy;

            // Keeps every button, nested ones included, whose top-most ancestor was assigned to
            // this tile, in the source list's order; buttons are not moved.
            HashSet<TitanButton> tile_top_level = new HashSet<TitanButton>(tile.Buttons);
            board_copy.ButtonList = board.ButtonList == null ? new List<TitanButton>()
                : board.ButtonList
                    .Where(button => tile_top_level.Contains(TopMostAncestor(button)))
                    .ToList();

            return board_copy;
        }

        private static TitanButton TopMostAncestor(TitanButton button)
        {
            TitanButton current = button;
            Int32 guard = 0;
            // The walk stops after 1000 parent steps even if the chain goes on.
            while (current.ParentButton != null && guard++ < 1000)
            {
                current = current.ParentButton;
            }
            return current;
        }

        /// <summary>
        /// Appends " (row-column)", counted from 1, before the extension; for example
        /// "boards/menu.zip" at row 0, column 1 becomes "boards/menu (1-2).zip", and an empty path
        /// gives "(1-2)".
        /// </summary>
        private static String BuildTilePath(String fullPath, Int32 row, Int32 column)
        {
            String tile_name = String.Format(" ({0}-{1})", row + 1, column + 1);
            if (String.IsNullOrEmpty(fullPath))
            {
                return tile_name.Trim();
            }

            String directory = Path.GetDirectoryName(fullPath);
            String file_name = Path.GetFileNameWithoutExtension(fullPath);
            String extension = Path.GetExtension(fullPath);
            String new_file_name = file_name + tile_name + extension;

            return String.IsNullOrEmpty(directory) ? new_file_name : Path.Combine(directory, new_file_name);
        }

        /// <summary>
        /// A non-positive scale returns the box unchanged rather than dividing by zero or a
        /// negative value.
        /// </summary>
        private static Rectangle ViewToDocument(Rectangle view_box)
        {
            Double scale = TitanBoard.Scale;
            if (scale <= 0)
            {
                return view_box;
            }

            return new Rectangle(
                (Int32)(view_box.Left / scale),
                (Int32)(view_box.Top / scale),
                (Int32)(view_box.Width / scale),
                (Int32)(view_box.Height / scale));
        }

        /// <summary>
        /// Top-level means having no parent button; a null button list gives an empty result.
        /// </summary>
        private static List<TitanButton> GetTopLevelButtons(TitanBoard board)
        {
            List<TitanButton> top_level = new List<TitanButton>();
            if (board.ButtonList == null)
            {
                return top_level;
            }

            foreach (TitanButton button in board.ButtonList)
            {
                if (button.ParentButton == null)
                {
                    top_level.Add(button);
                }
            }

            return top_level;
        }

        /// <summary>
        /// A background with positive size defines the extent; otherwise the union of the top-level
        /// buttons is used.
        /// </summary>
        private static Rectangle GetBoardExtent(TitanBoard board, List<TitanButton> top_level)
        {
            Rectangle background = board.BackgroundButton != null
                ? board.BackgroundButton.ViewBoundingBox
                : Rectangle.Empty;

            if (background.Width > 0 && background.Height > 0)
            {
                return background;
            }

            return UnionOf(top_level);
        }

        /// <summary>
        /// Returns Rectangle.Empty for null or empty input, which callers treat as no content.
        /// </summary>
        private static Rectangle UnionOf(List<TitanButton> buttons)
        {
            if (buttons == null || buttons.Count == 0)
            {
                return Rectangle.Empty;
            }

            Rectangle union = buttons[0].ViewBoundingBox;
            for (Int32 i = 1; i < buttons.Count; i++)
            {
                union = Rectangle.Union(union, buttons[i].ViewBoundingBox);
            }
            return union;
        }

        /// <summary>
        /// Gets the paper size in inches, rounds each side to the nearest whole number, and orders
        /// the sides by orientation. For example, 8.3 by 11.7 becomes 8 by 12 in portrait and 12 by
        /// 8 in landscape. An unknown key gives Size.Empty.
        /// </summary>
        private static Size ResolveSheetSize(String pageKey, Boolean landscape)
        {
            PageSize page_size;
            if (String.IsNullOrEmpty(pageKey) || !PaperSizes.TryGetValue(pageKey, out page_size))
            {
                return Size.Empty;
            }

            SizeF inches = page_size.GetSize(UnitType.Inches);
            Int32 width = (Int32)Math.Round(inches.Width);
            Int32 height = (Int32)Math.Round(inches.Height);
            Int32 short_edge = Math.Min(width, height);
            Int32 long_edge = Math.Max(width, height);
            return landscape ? new Size(long_edge, short_edge) : new Size(short_edge, long_edge);
        }

        /// <summary>
        /// Returns an empty string rather than null for unknown keys.
        /// </summary>
        private static String GetPageSizeName(String pageKey)
        {
            PageSize page_size;
            return String.IsNullOrEmpty(pageKey) || !PaperSizes.TryGetValue(pageKey, out page_size)
                ? String.Empty
                : page_size.Name;
        }
    }

    /// <summary>
    /// Result of a pagination attempt; Tiles holds only non-empty cells, so its count can be less
    /// than Rows times Columns.
    /// </summary>
    public class PaginationPlan
    {
        public PaginationPlan()
        {
            Tiles = new List<PaginationTile>();
        }

        public Boolean ShouldDivide { get; set; }
        public String PageSizeKey { get; set; }
        public String PageSizeName { get; set; }
        public Boolean Landscape { get; set; }
        public Size SheetSize { get; set; }
        public Int32 Columns { get; set; }
        public Int32 Rows { get; set; }
        /// <summary>
        /// Number of tiles whose content is larger than the sheet; it is the first thing
        /// IsBetterPlan compares.
        /// </summary>
        public Int32 OverflowTileCount { get; set; }
        public List<PaginationTile> Tiles { get; private set; }
    }

    /// <summary>
    /// One grid cell: Region is the area between its cuts, and Buttons are the top-level buttons
    /// whose centres fall in it.
    /// </summary>
    public class PaginationTile
    {
        public PaginationTile()
        {
            Buttons = new List<TitanButton>();
        }

        public Int32 Row { get; set; }
        public Int32 Column { get; set; }
        public Rectangle Region { get; set; }
        /// <summary>
        /// Set when the union of the cell's buttons is wider or taller than the sheet.
        /// </summary>
        public Boolean Overflows { get; set; }
        public List<TitanButton> Buttons { get; private set; }
    }
}
