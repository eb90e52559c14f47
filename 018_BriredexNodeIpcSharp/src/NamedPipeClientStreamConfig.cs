/*
 * Client pipe settings; IsMacOS, not runtime detection, makes the factory choose its macOS branch.
 */
using System.IO.Pipes;

namespace Briredex.NodeIpcSharp
{
    public class NamedPipeClientStreamConfig
    {
        public string PipeName = string.Empty;
        public PipeDirection PipeDirection = PipeDirection.InOut;
        public PipeTransmissionMode PipeTransmissionMode;
        public PipeOptions PipeOptions;
        public bool IsMacOS = false;
    }
}
