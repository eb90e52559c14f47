/*
 * Answers print queries for the single atom whose id was given at construction, and wraps
 * synchronous results in completed tasks. The page listing yields one page with that atom's id and
 * name, or none if the lookup fails. Atom sizes come from AtomPageSizeCalculator.GetAtomPrintSize,
 * and output sizes from GetPageSize with no margins given. Rendering goes through the shared
 * AtomPrintDataGenerator, either directly or through an AtomPagePrintDataGenerator.
 */
using System.Collections.Generic;
using System.Linq;
using PelteMex.Atom;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Rubicon;
using System.Threading.Tasks;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
namespace PelteMex.Rubicon.Printing
{

    //this is to fake that there is an atom printing mgr for QA TESTER
    [RubiconObjectProxyable]
    public class AtomPrintManager : IAtomPrintManager
    {
        private readonly string _atomId;
        private readonly IAtomLookup _atomLookup;
        private readonly AtomPrintDataGenerator _atomPrintDataGenerator;

        public AtomPrintManager(string atomId, IAtomLookup atomLookup, AtomPrintDataGenerator atomPrintDataGenerator)
        {
            _atomId = atomId;
            _atomLookup = atomLookup;
            _atomPrintDataGenerator = atomPrintDataGenerator;
        }

        public bool HasFixedContentSizes()
        {
            return false;
        }

        /// <summary>
        /// The pageSize argument is not used; the result depends only on the stored id.
        /// </summary>
        public Task<IEnumerable<PrintPageInfo>> GetPrintablePages(PrintSize pageSize)
        {
            var atom = _atomLookup.FindAtomById(_atomId);
            if (atom == null)
            {
                return Task.FromResult(Enumerable.Empty<PrintPageInfo>());
            }
            return Task.FromResult(new[]
            {
                new PrintPageInfo
                {
                   Id=_atomId,
                   Name=atom.Name
                }
            }.AsEnumerable());
        }

        public Task<IEnumerable<AtomSizeInfo>> GetPageAtomSizes(IEnumerable<string> pageIds)
        {
            // The Select is lazy, so each lookup runs when the caller enumerates the result, not
            // when the task is created. Duplicate ids produce duplicate entries.
            return Task.FromResult(pageIds.Select(id => new AtomSizeInfo
            {
                Id = id,
                Size = AtomPageSizeCalculator.GetAtomPrintSize(_atomLookup.FindAtomById(id))
            }).AsEnumerable());
        }

        public async Task<IEnumerable<AtomSizeInfo>> GetAllPageSizesLive()
        {
            // Passing null is harmless because GetPrintablePages ignores its argument. This chain
            // yields at most one entry, for the stored atom.
            var pageInfo = await GetPrintablePages(null);
            return await GetPageAtomSizes(pageInfo.Select(p => p.Id));
        }

        public Task<IEnumerable<AtomSizeInfo>> GetPageSizesLive(IEnumerable<string> pageIds)
        {
            return GetPageAtomSizes(pageIds);
        }

        public IPagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Design)
        {
            // A new generator is built on each call; the mode argument is not used.
            return new AtomPagePrintDataGenerator(options, _atomPrintDataGenerator, _atomLookup);
        }

        /// <summary>
        /// For QA we only need to ensure that the data is for a single atom
        /// </summary>
        /// <param name="options"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Task<IEnumerable<PrintPageRenderData>> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Design)
        {
            // The print data is generated eagerly while the array is built, so the work is
            // finished before the task is returned.
            return Task.FromResult(new[]
            {
                _atomPrintDataGenerator.GeneratePrintData(_atomId,_atomLookup.FindAtomById(_atomId),options)
            }.AsEnumerable());
        }

        public Task<IEnumerable<PrintPageSizeInfo>> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options)
        {
            // Each page's layout uses GetPageSize's default margins. Like the other Select
            // results, it is evaluated only when enumerated.
            return Task.FromResult(pages.Select(p => AtomPageSizeCalculator.GetPageSize(p.Size, options)).AsEnumerable());
        }

        /// <summary>
        /// There is nothing to cancel, because every task here is already complete when returned.
        /// </summary>
        public void CancelPrintTasks()
        {
        }
    }
}
