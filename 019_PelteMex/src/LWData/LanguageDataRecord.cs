/*
 * Represents a language record (object type 2038) whose first alternate stream holds sense, symbol
 * and lemma data. LoadData reads that stream into the three static boss properties, which every
 * instance shares. These properties must be set before LoadData runs, because the loader calls
 * them without null checks. The record body itself carries only a version byte after the base
 * data.
 */
using Brevity;
using System.IO;
using DataManager;

namespace PelteMex.LWData;

public class LanguageDataRecord : DataRecord
{
    private const byte _currentVersion = 1;

    public static SymbolBoss LocalSymbolBoss { get; set; }

    public static SenseBoss LocalSenseBoss { get; set; }

    public static LemmaBoss LocalLemmaBoss { get; set; }

    public override int ObjectTypeID => 2038;

    public SymbolDataFolder SymbolFolder => (SymbolDataFolder)base.ParentFolders![0];

    public LanguageDataRecord()
    {
    }

    public LanguageDataRecord(string name)
        : base(name)
    {
    }

    public override bool CopyOrClone(DataRecord sourceRecord, bool useCopy)
    {
        if (sourceRecord is not LanguageDataRecord)
        {
            return false;
        }
        if (!base.CopyOrClone(sourceRecord, useCopy))
        {
            return false;
        }
        return true;
    }

    public override bool ReadData(BinaryReader br)
    {
        if (!base.ReadData(br))
        {
            return false;
        }
        br.ReadByte();
        return true;
    }

    public override bool WriteData(BinaryWriter bw)
    {
        if (!base.WriteData(bw))
        {
            return false;
        }
        bw.Write((byte)1);
        return true;
    }

    public bool SaveData()
    {
        return true;
    }

    public void LoadData()
    {
        // If stream 0 is absent there is nothing to load, and the method returns without touching
        // the bosses.
        AltStream? altStream = GetAltStream(0);
        if (altStream == null)
        {
            return;
        }
        altStream.Load(delegate (BinaryReader br, object? _)
        {
            SerializationContext serializationContext = new SerializationContext();
            serializationContext.UseKeysForTags = false;
            serializationContext.LoadTagDefinitions = false;
            serializationContext.IncludeTagDefinitions = false;
            serializationContext.SortPartemes = false;


            SerializationContext wmCtx = serializationContext;
            // The stream header is an int version and a string; only the version is used. From
            // version 9 on, an int64 and a count-prefixed string list follow and are skipped. For
            // example, a version 8 stream goes straight from the header string to the sense data.
            int version = br.ReadInt32();
            br.ReadString();
            if (version >= 9)
            {
                br.ReadInt64();
                int stringCount = br.ReadInt32();
                for (int i = 0; i < stringCount; i++)
                {
                    _ = br.ReadString();
                }
            }
            // The three sections are read back to back from the same reader with the same context.
            // Each boss must therefore consume exactly its own section before the next one starts.
            LocalSenseBoss.LoadFromBinary(br, 1, wmCtx);
            LocalSymbolBoss.LoadFromBinary(br, 1, wmCtx);
            LocalLemmaBoss.LoadFromBinary(br, 1, wmCtx);
            return true;
        }, null);
    }
}
