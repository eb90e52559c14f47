/*
 * Turns a page id into print render data for one atom, using options fixed at construction. A
 * lookup through IAtomLookup resolves the atom, and AtomPrintDataGenerator builds the data. An id
 * that matches no atom yields null.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Rubicon;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Atoms;

namespace PelteMex.Rubicon.Printing
{
    [RubiconObjectProxyable]
    public class AtomPagePrintDataGenerator : IPagePrintDataGenerator, IDisposable
    {
        private readonly PagePrintOptions _options;
        private readonly AtomPrintDataGenerator _printDataGenerator;
        private readonly IAtomLookup _atomLookup;

        public AtomPagePrintDataGenerator(PagePrintOptions options, AtomPrintDataGenerator printDataGenerator, IAtomLookup atomLookup)
        {
            _options = options;
            _printDataGenerator = printDataGenerator;
            _atomLookup = atomLookup;
        }

        public PrintPageRenderData PrintPage(string pageId)
        {
            var atom = _atomLookup.FindAtomById(pageId);
            if (atom != null)
            {
                return _printDataGenerator.GeneratePrintData(pageId, atom, _options);
            }
            return null;
        }

        public PrintPageRenderData PrintPage(string pageId, PointF offset)
        {
            // The offset is not used, so this gives the same result as the single-argument
            // overload.
            return PrintPage(pageId);
        }

        /// <summary>
        /// Holds nothing to release, so disposing is a no-op.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
