/*
 * Represents a language record (object type 2037) kept inside a symbol folder. Past the base
 * record data, its body holds only a single version byte, which ReadData reads and discards.
 */
using System.Collections.Generic;
using System.IO;
using Brevity;
using DataManager;

namespace PelteMex.LWData;

public class CustomLanguageDataRecord : DataRecord
{
    private const byte _currentVersion = 1;

    public override int ObjectTypeID => 2037;

    /// <summary>
    /// Assumes the first parent folder is a SymbolDataFolder; the cast throws if the record sits in
    /// another folder type.
    /// </summary>
    public SymbolDataFolder SymbolFolder => (SymbolDataFolder)base.ParentFolders![0];

    public CustomLanguageDataRecord()
    {
    }

    public CustomLanguageDataRecord(string name)
        : base(name)
    {
    }

    public override bool CopyOrClone(DataRecord sourceRecord, bool useCopy)
    {
        // Sources of another record type are rejected before the base copy runs.
        if (sourceRecord is not CustomLanguageDataRecord)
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

    public bool SaveData(List<Symbol> symbolList)
    {
        return true;
    }

    public List<Symbol> LoadData()
    {
        return new List<Symbol>();
    }
}
