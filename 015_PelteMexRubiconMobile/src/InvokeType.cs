/*
 * Names the kinds of invoke request: window actions like drag, minimize and close, and object
 * operations like construct, call, get, set, event and dispose. Unknown is 0.
 */
namespace PelteMex.Rubicon.Mobile
{
    public enum InvokeType
    {
        Unknown,

        startdrag,
        stopdrag,
        minimize,
        maximize,
        unmaximize,
        close,

        InvokeConstructor,
        InvokeMethod,
        InvokeSet,
        InvokeGet,

        InvokeAddEvent,
        InvokeRemoveEvent,

        InvokeDispose,
        InvokeDisposeAll
    }
}
