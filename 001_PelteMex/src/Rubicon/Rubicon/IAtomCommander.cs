/*
 * Sends renderer commands either fire-and-forget or waiting for a typed result.
 */
using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.Rubicon.Rubicon;

public interface IAtomCommander
{
    void SendCommandAsync(IAtomRendererCommand command);

    TReturn SendCommandSync<TReturn>(IAtomRendererCommand<TReturn> command);
}
