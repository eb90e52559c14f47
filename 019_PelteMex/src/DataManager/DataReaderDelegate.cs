/*
 * Callback that reads from a BinaryReader with a caller-supplied tag and returns a bool.
 */
using System.IO;

namespace DataManager
{
    public delegate bool DataReaderDelegate(BinaryReader reader, object tag);
}
