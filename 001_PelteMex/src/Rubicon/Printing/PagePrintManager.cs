/*
 * Lists a project's pages, splits each page into paper-sized tiles, measures page sizes and
 * renders tiles into print data. Each async method captures the caller's synchronization context
 * and hands a thread-pool loop to the shared static task tracker. Each per-page step is sent back
 * to that context through a TaskFactory, so page loading and rendering run on the calling thread
 * while the loop does not block it. The page list comes from a depth-first walk of the root
 * project folder. PrintAllPages calls GetPrintablePages first and then renders each tile with a
 * fresh PagePrintDataGenerator.
 */
using DataManager;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Printing
{
    [RubiconObjectProxyable]
    public class PagePrintManager : IAtomPrintManager
    {
        private readonly IAppMngr _appMngr;
        private readonly IMainWindowHost _mainWindowHost;
        private readonly MpsManager _manager;
        private readonly OpenPageManager _openPageManager;
        private readonly ITextMeasurementService _textMeasurementService;
        private readonly AtomPrintDataGenerator _printDataGenerator;
        
        /// <summary>
        /// Static, so every instance and every method here hands its work to the same tracker, and
        /// CancelPrintTasks also goes through it. Work is passed as a delegate taking a
        /// cancellation token, which each loop checks once per item.
        /// </summary>
        private static IAsyncTaskTracker _printAsyncTaskTracker = new AsyncTaskTracker();

        public PagePrintManager(
            IAppMngr appMngr,
            IMainWindowHost mainWindowHost,
            MpsManager manager,
            OpenPageManager openPageManager,
            ITextMeasurementService textMeasurementService,
            AtomPrintDataGenerator printDataGenerator)
        {
            _appMngr = appMngr;
            _mainWindowHost = mainWindowHost;
            _manager = manager;
            _openPageManager = openPageManager;
            _textMeasurementService = textMeasurementService;
            _printDataGenerator = printDataGenerator;
        }

        public bool HasFixedContentSizes() => true;

        public async Task<IEnumerable<PrintPageInfo>> GetPrintablePages(PrintSize pageSize)
        {
            // Throws InvalidOperationException when the caller has no synchronization context, so
            // this must be called from a thread that has one, such as the UI thread. Note that
            // this happens even when pageSize is null.
            var mainContext = TaskScheduler.FromCurrentSynchronizationContext();
            TaskFactory factory = new TaskFactory(mainContext);

            var pageInfoList = new List<PrintPageInfo>();
            // Walks the whole project on the calling thread. Each entry's Id is a page record ID
            // as a string, which Paginate later parses back to an int.
            GetProjectPages(_manager.RootProject, pageInfoList, recurse: true);

            // With no paper size there is nothing to tile against, so each page is returned once
            // with its default zero offset and the tracker is not used.
            if (pageSize == null) { 
                return pageInfoList;
            }

            return await _printAsyncTaskTracker.TrackTask(ct => Task.Run(async () =>
                {
                    var returnList = new List<PrintPageInfo>();

                    foreach (PrintPageInfo p in pageInfoList)
                    {
                        // On cancellation the partial list is cleared, so the caller gets an empty
                        // result rather than some of the tiles.
                        if (ct.IsCancellationRequested)
                        {
                            returnList.Clear();
                            break;
                        }

                        // Paginate loads page properties through the main window, so it runs on
                        // the captured context. Awaiting each call keeps pages in order and
                        // handles one at a time.
                        await factory.StartNew(() => { returnList.AddRange(Paginate(int.Parse(p.Id), pageSize.Width, pageSize.Height)); });
                    }

                    return returnList;
                }));
        }

        /// <summary>
        /// Splits one page's content bounding box into tiles of printableWidth by printableHeight,
        /// going left to right along a row and then down to the next row; each Offset is the
        /// negated top-left corner of its tile. Example: content 2000 wide and 1000 high on an 816
        /// by 1056 tile gives three tiles at x offsets 0, -816 and -1632. The loop stops there
        /// because 2000-1632=368 does not exceed 817, and 1000 never exceeds 1057.
        /// </summary>
        private IEnumerable<PrintPageInfo> Paginate(int pageId, float printableWidth, float printableHeight)
        {
            var result = new List<PrintPageInfo>();
            PageMetaInfo metaInfo = Page.LoadPageProperties(_mainWindowHost.MainWindow, pageId);

            // A page whose properties cannot be loaded yields no tiles, so it drops out of the
            // print.
            if (metaInfo == null)
            {
                return result;
            }

            int pageWidth = metaInfo.ContentBoundingBox.Width;
            int pageHeight = metaInfo.ContentBoundingBox.Height;

            float left = 0;
            float top = 0;
            
            // The +1 lets content overshoot the tile by up to one unit without starting another
            // tile.
            bool notDone = pageWidth - left > printableWidth + 1;
            bool notDone2 = pageHeight - top > printableHeight + 1;

            // Content that fits in one tile gets a single entry with a zero offset.
            if (!notDone && !notDone2)
            {
                result.Add(new PrintPageInfo { Id = pageId.ToString(), Name = metaInfo.Name, Offset = new PointF(-left, -top) });
                return result;
            }

            do
            {
                // The tile at the current position is added before the overflow test, so the last
                // tile in each direction is still emitted.
                result.Add(new PrintPageInfo { Id = pageId.ToString(), Name = metaInfo.Name, Offset = new PointF(-left, -top) });

                notDone = pageWidth - left > printableWidth + 1;
                notDone2 = pageHeight - top > printableHeight + 1;

                // Width is checked first. While the row still overflows, move right; once it fits,
                // reset to the left edge and move down a row. The loop ends only after a tile that
                // overflows neither right nor down.
                if (notDone)
                {
                    left += printableWidth;
                }
                else if (notDone2)
                {
                    left = 0;
                    top += printableHeight;
                }

            } while (notDone || notDone2);

            return result;
        }

        /// <summary>
        /// Measures each id's page size with one shared generator, built with no options in Design
        /// mode and disposed when the loop ends. On cancellation the loop stops but keeps the sizes
        /// already collected. pageIds is enumerated inside the background task, not copied first.
        /// </summary>
        public async Task<IEnumerable<AtomSizeInfo>> GetPageAtomSizes(IEnumerable<string> pageIds)
        {
            var mainContext = TaskScheduler.FromCurrentSynchronizationContext();
            TaskFactory factory = new TaskFactory(mainContext);

            return await _printAsyncTaskTracker.TrackTask(ct => Task.Run(async () =>
            {
                var returnList = new List<AtomSizeInfo>();

                using (PagePrintDataGenerator printDataGenerator = GetPrintDataGenerator(null))
                {
                    foreach (var id in pageIds)
                    {
                        if (ct.IsCancellationRequested) { break; }

                        // GetPageSize runs on the captured context, and awaiting it keeps the
                        // results in the same order as pageIds.
                        await factory.StartNew(() =>
                            returnList.Add(
                                new AtomSizeInfo { Id = id, Size = printDataGenerator.GetPageSize(id) }));
                    }
                }

                return returnList;
            }));
        }

        /// <summary>
        /// Gathers every page in the project on the calling thread and measures them all through
        /// GetPageSizesLive.
        /// </summary>
        public Task<IEnumerable<AtomSizeInfo>> GetAllPageSizesLive()
        {
            var pageInfoList = new List<PrintPageInfo>();
            GetProjectPages(_manager.RootProject, pageInfoList, recurse: true);

            return GetPageSizesLive(pageInfoList.Select(p => p.Id));
        }

        /// <summary>
        /// Same pattern as GetPageAtomSizes but reports content size. The ids are copied to a list
        /// on the calling thread before the background task starts.
        /// </summary>
        public async Task<IEnumerable<AtomSizeInfo>> GetPageContentSizes(IEnumerable<string> pageIds)
        {
            var mainContext = TaskScheduler.FromCurrentSynchronizationContext();
            TaskFactory factory = new TaskFactory(mainContext);

            List<string> ids = pageIds.ToList();

            return await _printAsyncTaskTracker.TrackTask(ct => Task.Run(async () =>
            {
                var returnList = new List<AtomSizeInfo>();

                using (PagePrintDataGenerator printDataGenerator = GetPrintDataGenerator(null))
                {
                    foreach (string id in ids)
                    {
                        if (ct.IsCancellationRequested) { break; }

                        await factory.StartNew(() =>
                            returnList.Add(
                                new AtomSizeInfo { Id = id, Size = printDataGenerator.GetPageContentSize(id) }));
                    }
                }

                return returnList;
            }));
        }

        /// <summary>
        /// Same pattern, using the generator's live page size; a cancelled run returns the sizes
        /// gathered so far.
        /// </summary>
        public async Task<IEnumerable<AtomSizeInfo>> GetPageSizesLive(IEnumerable<string> pageIds)
        {
            var mainContext = TaskScheduler.FromCurrentSynchronizationContext();
            TaskFactory factory = new TaskFactory(mainContext);

            List<string> ids = pageIds.ToList();

            return await _printAsyncTaskTracker.TrackTask(ct => Task.Run(async () =>
            {
                var returnList = new List<AtomSizeInfo>();

                using (PagePrintDataGenerator printDataGenerator = GetPrintDataGenerator(null))
                {
                    foreach (string id in ids)
                    {
                        if (ct.IsCancellationRequested) { break; }

                        await factory.StartNew(() =>
                            returnList.Add(
                                new AtomSizeInfo { Id = id, Size = printDataGenerator.GetPageSizeLive(id) }));
                    }
                }

                return returnList;
            }));
        }

        /// <summary>
        /// The interface gives mode no default, so interface callers must pass it; the call is
        /// forwarded to the public overload.
        /// </summary>
        IPagePrintDataGenerator IAtomPrintManager.GetPrintDataGenerator(PagePrintOptions options,
            ApplicationMode mode)
        { 
            return GetPrintDataGenerator(options, mode);
        }

        public PagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options,
            ApplicationMode mode = ApplicationMode.Design)
        { 
            // Each call builds a new generator that the caller must dispose; every use in this
            // class is wrapped in a using block.
            return new PagePrintDataGenerator(options, mode, _appMngr, _manager, _textMeasurementService, _openPageManager, _printDataGenerator);
        }

        /// <summary>
        /// Renders every tile of every page. options must not be null because its PaperSize is
        /// read; a null PaperSize gives one untiled render per page. Returns null on cancellation
        /// and also when nothing was rendered, never an empty list.
        /// </summary>
        public async Task<IEnumerable<PrintPageRenderData>> PrintAllPages(PagePrintOptions options,
            ApplicationMode mode = ApplicationMode.Design)
        {
            var mainContext = TaskScheduler.FromCurrentSynchronizationContext();
            TaskFactory factory = new TaskFactory(mainContext);

            // Tiles are worked out first, on the calling context. PrintPage below is given the
            // page id and the tile offset, so each tile renders its own region of the page.
            IEnumerable<PrintPageInfo> pages = await GetPrintablePages(options.PaperSize);

            return await _printAsyncTaskTracker.TrackTask(ct => Task.Run(async () =>
            {
                var returnList = new List<PrintPageRenderData>();

                foreach (var p in pages)
                {
                    // A fresh generator is created and disposed for every tile.
                    using (PagePrintDataGenerator printer = GetPrintDataGenerator(options, mode))
                    {
                        if (ct.IsCancellationRequested) { return null; }

                        // Point.Round turns the float tile offset into whole units before
                        // PrintPage runs on the captured context.
                        await factory.StartNew(() =>
                            returnList.Add(
                                printer.PrintPage(
                                    _mainWindowHost.MainWindow,
                                    int.Parse(p.Id),
                                    Point.Round(p.Offset))));
                    }
                }
                
                return returnList.Count > 0 ? returnList : null;
            }));
        }

        /// <summary>
        /// Converts each measured size into output page geometry for the given options. Unlike the
        /// methods above it uses no context factory, so AtomPageSizeCalculator runs on the thread
        /// pool. A cancelled run keeps the sizes done so far.
        /// </summary>
        public async Task<IEnumerable<PrintPageSizeInfo>> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options)
        {
            return await _printAsyncTaskTracker.TrackTask(ct => Task.Run(() =>
            {
                var returnList = new List<PrintPageSizeInfo>();

                foreach (var p in pages)
                {
                    if (ct.IsCancellationRequested) { break; }

                    // The cast uses PrintSize's implicit conversion to AtomSizeF.
                    returnList.Add(AtomPageSizeCalculator.GetPageSize((AtomSizeF)p.Size, options));
                }

                return returnList;
            }));
        }

        /// <summary>
        /// Adds one entry per page record, in folder order, descending depth-first into subfolders.
        /// </summary>
        private static void GetProjectPages(DataFolder folder, List<PrintPageInfo> pageList, bool recurse)
        {
            foreach (DataRecord item in folder)
            {
                // && binds tighter than ||, so records of type 1010 are always descended into,
                // while type 1011 is descended into only when recurse is true. Both types are cast
                // to DataFolder.
                if (recurse && item.ObjectTypeID == 1011 || item.ObjectTypeID == 1010)
                {
                    GetProjectPages((DataFolder)item, pageList, recurse: true);
                }
                else if (item.ObjectTypeID == 1030)
                {
                    // Records of type 1030 are collected as pages keyed by record ID; any other
                    // type is skipped.
                    pageList.Add(new PrintPageInfo { Id = item.RecordID.ToString(), Name = item.Name });
                }
            }
        }

        /// <summary>
        /// Asks the shared static tracker to cancel; running loops stop at their next per-item
        /// check.
        /// </summary>
        public void CancelPrintTasks()
        {
            _printAsyncTaskTracker.CancelPendingTasks();
        }
    }
}
