using ProjectSys;
using System.Threading.Tasks;
using PelteMex.AseAtom;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// How an atom's size maps onto the printed page.
    /// </summary>
    public enum PrintType
    {
        /// <summary>Prints atoms at the actual size specified in atom's settings.</summary>
        Actual,
        /// <summary>Prints atoms stretched to the print area size (atomSize * (printAreaSize/pageSize)).</summary>
        Scale,
        /// <summary>Prints atoms centered on the print area.</summary>
        Center,
        Normal = Actual,
        Fit = Scale
    }

    /// <summary>
    /// Printing for whole projects or single atoms; landscape selects page orientation.
    /// </summary>
    public interface IScriptAtomPrinter
    {
        /// <summary>
        /// AtomContext is the script context the project pages are printed from.
        /// </summary>
        Task PrintProject(AtomContext context, IAppMngr appMngr, MpsProject project, PrintType printType, bool landscape);
        Task PrintAtom(IAppMngr appMngr, Atom.Atom atomToPrint, PrintType printType, bool landscape);
    }
}
