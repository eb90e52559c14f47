/*
 * Builds the render data for one atom's printed page. It takes the atom's print size, fills in the
 * page layout, and requests render data at the resulting scale.
 */
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Rubicon;
using Point = System.Drawing.Point;

namespace PelteMex.Rubicon.Printing
{
    public class AtomPrintDataGenerator
    {
        private readonly IRenderDataGenerator _renderDataGenerator;

        public AtomPrintDataGenerator(IRenderDataGenerator renderDataGenerator)
        {
            _renderDataGenerator = renderDataGenerator;
        }

        public PrintPageRenderData GeneratePrintData(string id, Atom.Atom atom, PagePrintOptions printOptions)
        {
            var printPageData = new PrintPageRenderData
            {
                Id = id,
                Name = atom.Name
            };
            var printSize = AtomPageSizeCalculator.GetAtomPrintSize(atom);
            // The layout is written straight into printPageData with empty margins. The printScale
            // this yields is what the render data generator is given.
            AtomPageSizeCalculator.GetPageSize(printSize, printOptions, printPageData, PageMargins.Empty, out float printScale);
            printPageData.RenderData = _renderDataGenerator.GetRenderData(atom, printScale, printSize);

            return printPageData;
        }
    }
}
