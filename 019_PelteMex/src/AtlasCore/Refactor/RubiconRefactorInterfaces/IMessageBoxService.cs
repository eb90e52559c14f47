/*
 * Shows message boxes through overloads that add, in turn, a caption, buttons, custom button
 * labels, an icon and a default button. Each overload returns a DialogReturn.
 */
using PelteMex.Interfaces;

namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    public interface IMessageBoxService
    {
        DialogReturn Show(string text);
        DialogReturn Show(string text, string caption);
        DialogReturn Show(string text, string caption, MessageBoxButtons buttons);
        DialogReturn Show(string text, string caption, MessageBoxButtons buttons, string[] customButtonLabels);
        DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);
    }


    /// <summary>
    /// The values are 0, 1, 3 and 4, with none at 2, so casting 2 gives an unnamed value.
    /// </summary>
    public enum MessageBoxButtons
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    /// <summary>
    /// The values step by 256, from 0 to 512.
    /// </summary>
    public enum MessageBoxDefaultButton
    {
        Button1 = 0,
        Button2 = 256,
        Button3 = 512
    }

    /// <summary>
    /// Several names share a value: Hand, Stop and Error are 16; Exclamation and Warning are 48;
    /// Asterisk and Information are 64.
    /// </summary>
    public enum MessageBoxIcon
    {
        None = 0,
        Hand = 16,
        Stop = 16,
        Error = 16,
        Question = 32,
        Exclamation = 48,
        Warning = 48,
        Asterisk = 64,
        Information = 64
    }
}
