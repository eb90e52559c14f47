/*
 * Gives subscribers the first chance at each system button press or release. If none sets Handled,
 * the event goes on to the base InputHandler's down or up handling.
 */
using System;
using PelteMex.Atom;

namespace PelteMex.Rubicon.AppManager;

public class SystemButtonInputFilter : InputHandler
{
    public event EventHandler<SystemButtonEventArgs> HandleSystemButton;

    protected virtual void OnHandleSystemButton(SysButton btn, bool down)
    {
        // Creating this to possibly accomodate subclasses that need to supply an eventargs in the event call
        var args = new SystemButtonEventArgs(btn, down);
        HandleSystemButton?.Invoke(this, args);

        // A subscriber that sets Handled to true stops the base handling for this press or
        // release.
        if (!args.Handled)
        {
            if (down)
            {
                base.OnSysButtonDown(btn);
            }
            else
            {
                base.OnSysButtonUp(btn);
            }
        }
    }
}

public class SystemButtonEventArgs : EventArgs
{
    public SysButton Btn { get; }
    public bool Down { get; }
    /// <summary>
    /// Starts as false; event subscribers set it to claim the button event.
    /// </summary>
    public bool Handled { get; set; }

    public SystemButtonEventArgs(SysButton btn, bool down)
    {
        Btn = btn;
        Down = down;
    }
}
