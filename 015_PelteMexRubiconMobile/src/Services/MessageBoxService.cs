/*
 * Shows message boxes by sending the text, caption, buttons, icon, default button and custom
 * labels to a JavaScript "messageBox" callback. It then blocks until the callback replies with a
 * DialogReturn. Every Show overload goes through one static helper, which sets any option the
 * caller leaves out to null.
 */
using PelteMex.Interfaces;
using Microsoft.Extensions.Logging;
using AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Mobile.Services;

public class MessageBoxService : IMessageBoxService
{
    public MessageBoxService(ILogger<MessageBoxService> logger)
    {
        logger.LogDebug("MessageBoxService created with logger.");
    }

    public DialogReturn Show(string text)
    {
        return DoShow(text);
    }

    public DialogReturn Show(string text, string caption)
    {
        return DoShow(text, caption);
    }

    public DialogReturn Show(string text, string caption, MessageBoxButtons buttons)
    {
        return DoShow(text, caption, buttons, customButtonLabels: []);
    }

    public DialogReturn Show(string text, string caption, MessageBoxButtons buttons, string[] customButtonLabels)
    {
        // Icon and default button are sent as null alongside the custom labels.
        return DoShow(text, caption, buttons, null, null, customButtonLabels);
    }

    public DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return DoShow(text, caption, buttons, icon);
    }

    public DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
    {
        return DoShow(text, caption, buttons, icon, defaultButton);
    }

    static DialogReturn DoShow(string text, string? caption = null, MessageBoxButtons? buttons = null, MessageBoxIcon? icon = null, MessageBoxDefaultButton? defaultButton = null, params string[] customButtonLabels)
    {
        // The anonymous object takes its member names from the parameters, so renaming a parameter
        // renames the field passed to the callback.
        var task = JsCallbackContext.RunAsyncCallback<DialogReturn>("messageBox", new { text, caption, buttons, icon, defaultButton, customButtonLabels });

        // Blocks the calling thread until the dialog returns. GetResult rethrows a callback
        // failure directly rather than wrapped in AggregateException.
        return task.GetAwaiter().GetResult();
    }
}
