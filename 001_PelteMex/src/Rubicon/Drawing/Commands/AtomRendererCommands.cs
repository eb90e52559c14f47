/*
 * Holds the event that carries a renderer command with its options, and a command reporting an
 * atom's content progress or error. The progress command names its single atom as affected, so
 * sending it async for an atom not yet rendered forces drawing.
 */
using System.Collections.Generic;
using Common.NetStandard.RubiconInterface;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class AtomRendererCommandEvent
    {
        public AtomRendererCommandEvent(IAtomRendererCommand command, RendererCommandOptions options)
        {
            Command = command;
            Options = options;
        }

        public IAtomRendererCommand Command { get; set; }

        public RendererCommandOptions Options { get; }
    }

    public class ContentProgressCommand : IAtomRendererCommand
    {
        public string AtomId { get; }
        public AtomContentProgressState State { get; }
        public int? Percentage { get; }
        public TranslatableString ErrorMessage { get; }

        private readonly string[] _affectedAtomIds;

        public ContentProgressCommand(string atomId, int? percentage) : this(atomId, AtomContentProgressState.InProgress, percentage)
        {
        }

        public ContentProgressCommand(string atomId, TranslatableString errorMessage) : this(atomId,
            AtomContentProgressState.Error, null)
        {
            // The error form has State Error and a null Percentage.
            ErrorMessage = errorMessage;
        }

        public ContentProgressCommand(string atomId, AtomContentProgressState state,
            int? percentage = null)
        {
            // Complete reports 100 whatever percentage was passed, so (id, Complete, 40) gives
            // 100.
            Percentage = state == AtomContentProgressState.Complete ? 100 : percentage;
            AtomId = atomId;
            State = state;
            
            _affectedAtomIds = [atomId];
        }
        public AtomCommandType Type => AtomCommandType.ContentProgress;
        public IReadOnlyCollection<string> GetAffectedAtomsIds()
        {
            return _affectedAtomIds;
        }
    }
}
