/*
 * Renderer commands expose a type and affected atom ids; the generic variant adds a settable
 * result.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public interface IAtomRendererCommand
    {
        AtomCommandType Type { get; }

        IReadOnlyCollection<string> GetAffectedAtomsIds();
    }

    public interface IAtomRendererCommand<TReturn> : IAtomRendererCommand
    {
        TReturn Result { get; set; }
    }
}
