/*
 * Server pipe settings passed straight to the factory; AllowMultipleUsers defaults to true, so
 * access is widened unless a caller clears it.
 */
using System.IO.Pipes;

namespace Briredex.NodeIpcSharp
{
    public class NamedPipeServerStreamConfig
    {
        public string PipeName = string.Empty;
        public PipeDirection PipeDirection = PipeDirection.InOut;
        public int NumberOfServerInstances = 1;
        public PipeTransmissionMode PipeTransmissionMode;
        public PipeOptions PipeOptions;
        public int InBufferSize;
        public int OutBufferSize;
        public bool AllowMultipleUsers = true;
    }
}
