using System;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Specifies how an <see cref="IAtomRenderer"/> should execute a command.
    /// </summary>
    [Flags]
    public enum RendererCommandOptions
    {
        /// <summary>
        /// No special options.
        /// </summary>
        None = 0,
        /// <summary>
        /// Indicates that this command will attempt to draw even if the mouse is hidden.
        /// </summary>
        Draw = 1,
        /// <summary>
        /// Indicates that the command will force a redraw even if the command did not make any changes.
        /// </summary>
        ForceDraw = 2,
        /// <summary>
        /// Indicates that the command will be executed on the window thread. Do not force command execution on the window
        /// thread to wait on another thread, such as the background draw thread, to execute.
        /// </summary>
        Synchronous = 4
    }
}
