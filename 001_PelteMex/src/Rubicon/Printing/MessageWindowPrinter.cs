/*
 * Prints a message window by wrapping it in a new MessageWindowPrintManager. It submits that
 * manager to the atom print service with Actual scaling and a landscape flag read from settings.
 */
using System.Threading.Tasks;
using AtlasCore.Refactor.AppManager;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    public class MessageWindowPrinter: IMessageWindowPrinter
    {
        private readonly IAtomPrintService _atomPrintService;
        private readonly ITextMeasurementService _textMeasurementService;

        public MessageWindowPrinter(IAtomPrintService atomPrintService, ITextMeasurementService textMeasurementService)
        {
            _atomPrintService = atomPrintService;
            _textMeasurementService = textMeasurementService;
        }

        public Task Print(MessageWindow messageWindow)
        {
            var printManager = new MessageWindowPrintManager(messageWindow, _textMeasurementService);
            return _atomPrintService.PrintAsync(printManager, messageWindow.Name, PrintPageScaling.Actual,
                LWDataManager.Settings.GetBoolean("MsgWndPrintLandscape"));
        }

    }
}
