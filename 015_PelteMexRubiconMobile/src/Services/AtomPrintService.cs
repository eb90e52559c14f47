/*
 * Wraps a print manager in an object proxy so JavaScript can call back into it, packs title,
 * scaling, orientation and the manager's fixed-size flag into options, and hands them to the JS
 * atomPrintService callback. The returned task is that callback's task.
 */
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Printing;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Mobile.Services;

public class AtomPrintService(IObjectProxyServices objectProxyServices) : IAtomPrintService
{
    public Task PrintAsync(
        IAtomPrintManager printManager,
        string title,
        PrintPageScaling printPageScaling,
        bool landscape)
    {
        // The proxy, not the raw manager, goes into the options, so JavaScript reaches the manager
        // through proxy calls.
        var proxy = ObjectProxy.CreateProxyForObject(objectProxyServices, printManager);

        var printOptions = new AtomPrintOptions
        {
            title = title,
            printManager = proxy,
            printPageScaling = printPageScaling,
            orientation = landscape
                ? PageOrientation.LANDSCAPE
                : PageOrientation.PORTRAIT,
            hasFixedContentSizes = printManager.HasFixedContentSizes()
        };

        //Calls the JS Atom Print Service
        return JsCallbackContext.RunAsyncCallback<string>(
            "atomPrintService",
            printOptions);
    }
}
