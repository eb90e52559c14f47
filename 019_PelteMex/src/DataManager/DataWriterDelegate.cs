/*
 * Callback that writes to a BinaryWriter with a caller-supplied tag and returns a bool.
 */
using System.IO;

namespace DataManager
{
    public delegate bool DataWriterDelegate(BinaryWriter writer, object tag);
}
