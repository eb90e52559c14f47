/*
 * Represents a symbol library folder (object type 2036) that holds symbol records plus library
 * metadata such as family, group, name, version, stamp, description and composite names. WriteData
 * and ReadData serialize that metadata after the base folder data behind a version byte, and
 * ReadData still accepts older layouts that lack some fields. Close collects the Symbol behind
 * each SymbolDataRecord and requires a one-to-one sense-symbol mapping. It then hands the list to
 * the folder's custom-language record, creating that record if it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brevity;
using DataManager;

namespace PelteMex.LWData;

public class SymbolDataFolder : SortedDataFolder
{
    private const byte _currentVersion = 4;

    public override int ObjectTypeID => 2036;

    public bool IsReadOnly { get; set; }

    public bool IsOutdated { get; set; }

    public string? FamilyName { get; set; }

    public string? GroupName { get; set; }

    public string? LibraryName { get; set; }

    public int LibraryVersion { get; set; }

    public string? LibraryStamp { get; set; }

    public string? LibraryDescription { get; set; }

    public List<string> CompositeNameList { get; set; }

    public SymbolDataManager SymbolManager => (SymbolDataManager)base.DataManager;

    /// <summary>
    /// SymbolDataManager.CreateRecord uses this constructor, which defaults to read-only with group
    /// "\\". The named constructor instead leaves IsReadOnly false and GroupName null.
    /// </summary>
    public SymbolDataFolder()
    {
        IsReadOnly = true;
        CompositeNameList = new List<string>();
        GroupName = "\\";
    }

    public SymbolDataFolder(string name, bool isCaseSensitive)
        : base(name, isCaseSensitive)
    {
        CompositeNameList = new List<string>();
    }

    public void Close()
    {
        List<Symbol> list = new List<Symbol>();
        foreach (DataRecord file in base.FileCollection)
        {
            if (file is SymbolDataRecord symbolDataRecord)
            {
                // Symbols are looked up by record name through the language manager. A missing
                // symbol throws and aborts Close before anything is saved.
                Symbol? symbol = LWDataManager.LanguageManager.GetSymbol(symbolDataRecord.Name);
                if (symbol == null)
                {
                    throw new Exception("Trouble finding symbol. Name: " + symbolDataRecord.Name);
                }
                list.Add(symbol);
                // Each symbol must have exactly one sense, and that default sense must have
                // exactly one symbol; any other shape throws.
                if (symbol.SenseCount != 1 || symbol.DefaultSense.SymbolCount != 1)
                {
                    throw new Exception("Illegal sense-symbol combination");
                }
            }
        }
        // The lookup tries "Language" first, then "CustomLanguage", and creates "CustomLanguage"
        // only if neither exists. The cast throws if a record with either name has another type.
        CustomLanguageDataRecord? obj = (CustomLanguageDataRecord?)GetRecord("Language");
        if (obj == null)
        {
            obj = (CustomLanguageDataRecord?)GetRecord("CustomLanguage");
        }
        if (obj == null)
        {
            obj = new CustomLanguageDataRecord("CustomLanguage");
            Add(obj);
        }
        obj.SaveData(list);
    }

    public override bool WriteData(BinaryWriter bw)
    {
        if (!base.WriteData(bw))
        {
            return false;
        }
        bw.Write(_currentVersion);
        bw.Write(IsReadOnly);
        // Null and empty strings are both written as empty, since BinaryWriter rejects a null
        // string. After a read they come back as empty, not null.
        bw.Write(string.IsNullOrEmpty(FamilyName) ? "" : FamilyName);
        bw.Write(string.IsNullOrEmpty(GroupName) ? "" : GroupName);
        bw.Write(string.IsNullOrEmpty(LibraryName) ? "" : LibraryName);
        bw.Write(LibraryVersion);
        bw.Write(string.IsNullOrEmpty(LibraryStamp) ? "" : LibraryStamp);
        bw.Write(string.IsNullOrEmpty(LibraryDescription) ? "" : LibraryDescription);
        bw.Write(CompositeNameList.Count);
        foreach (string compositeName in CompositeNameList)
        {
            bw.Write(compositeName);
        }
        // An empty FamilyName is filled from LibraryName in memory only, after the write; the
        // stream already holds the empty value.
        if (string.IsNullOrEmpty(FamilyName))
        {
            FamilyName = LibraryName;
        }
        return true;
    }

    public override bool ReadData(BinaryReader br)
    {
        if (!base.ReadData(br))
        {
            return false;
        }
        // Fields are gated by version: IsReadOnly from 3, FamilyName from 2, GroupName from 4. For
        // example, a version 2 folder reads FamilyName but keeps IsReadOnly true and GroupName
        // "\\" from the constructor. The read order matches the write order.
        byte b = br.ReadByte();
        if (b >= 3)
        {
            IsReadOnly = br.ReadBoolean();
        }
        if (b >= 2)
        {
            FamilyName = br.ReadString();
        }
        if (b >= 4)
        {
            GroupName = br.ReadString();
        }
        LibraryName = br.ReadString();
        LibraryVersion = br.ReadInt32();
        LibraryStamp = br.ReadString();
        LibraryDescription = br.ReadString();
        // Reads the count-prefixed list written by WriteData and replaces any existing list.
        int compositeCount = br.ReadInt32();
        CompositeNameList = new List<string>(compositeCount);
        for (int i = 0; i < compositeCount; i++)
        {
            CompositeNameList.Add(br.ReadString());
        }
        return true;
    }
}
