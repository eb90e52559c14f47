/*
 * Manages symbol library files. It maps object type IDs 2035 to 2038 to the symbol, folder and
 * language record classes, and on Open it selects one SymbolDataFolder from the root as the active
 * library. The summary properties read through that folder and fall back to "None", 0 or false
 * when no folder is set. Image lookups find a symbol record by id in the folder and pick a frame
 * by colour preference or raw index. Close saves the folder only when it is writable and marked
 * outdated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataManager;
using PelteMex.Atom.Render;
using Microsoft.Extensions.Logging;
namespace PelteMex.LWData;

public class SymbolDataManager : DataManager.DataManager
{
    /// <summary>
    /// This static flag is shared by every manager and chooses between the last root folder and the
    /// first.
    /// </summary>
    public static bool UseLastFoundSymbolFolder { get; set; }

    public SymbolDataFolder? SymbolFolder { get; set; }

    public bool IsActive { get; set; }

    /// <summary>
    /// Unlike the other summary properties, this one throws instead of falling back when no folder
    /// is set.
    /// </summary>
    public List<string> CompositeNameList
    {
        get
        {
            List<string>? list = SymbolFolder?.CompositeNameList;
            if (list == null)
            {
                throw new InvalidOperationException("SymbolFolder is null.");
            }
            return list;
        }
    }

    public string FamilyName => SymbolFolder?.FamilyName ?? "None";

    public string LibraryName => SymbolFolder?.LibraryName ?? "None";

    public int SymbolCount => SymbolFolder?.Count ?? 0;

    public string DisplayName => LibraryName;

    public bool IsReadOnly => SymbolFolder?.IsReadOnly ?? false;

    public SymbolDataManager(ILogger logger)
        : base(logger)
    {
    }

    protected override void Open(Stream fileStream, FileAccess fileAccess, bool validateLoad, int[] typesToLoad, bool exists)
    {
        // The folder is reset first so that a folder from a previously opened file cannot outlive
        // this open.
        SymbolFolder = null;
        IsActive = true;
        base.Open(fileStream, fileAccess, validateLoad, typesToLoad, exists);
        // With three root folders, the flag selects index 2, otherwise index 0. The cast throws if
        // the chosen folder is not a SymbolDataFolder.
        List<DataFolder> list = RootFolder!.GetFolders(false);
        if (list != null && list.Count > 0)
        {
            if (UseLastFoundSymbolFolder)
            {
                SymbolFolder = (SymbolDataFolder)list[list.Count - 1];
            }
            else
            {
                SymbolFolder = (SymbolDataFolder)list[0];
            }
        }
        // When no folder is found, the file is closed before the exception is thrown. This Close
        // skips the save step because SymbolFolder is null.
        if (SymbolFolder == null)
        {
            Close();
            throw new InvalidOperationException("Failed to find SymbolFolder.");
        }
    }

    public override void Close()
    {
        // The folder is saved while the file is still open, then the folder's Close runs. If that
        // Close throws, for example on a symbol with no match, base.Close is never reached.
        if (SymbolFolder != null && !SymbolFolder.IsReadOnly && SymbolFolder.IsOutdated)
        {
            SymbolFolder.SaveAll(DataRecord.SaveRecurseType.All);
            SymbolFolder.Close();
        }
        base.Close();
    }

    /// <summary>
    /// Unknown type IDs fall through to the base factory.
    /// </summary>
    protected override DataRecord? CreateRecord(int objectType) => objectType switch
    {
        2035 => new SymbolDataRecord(), 2036 => new SymbolDataFolder(),
        2038 => new LanguageDataRecord(), 2037 => new CustomLanguageDataRecord(),
        _ => base.CreateRecord(objectType)
    };

    public SymbolDataRecord? GetSymbolRecord(string id) => (SymbolDataRecord?)(SymbolFolder?.GetRecord(id));

    public IImage? GetImage(string id) => GetImage(id, ColorPreferenceEnum.None);

    public IImage? GetImage(string id, ColorPreferenceEnum colorPreference)
    {
        SymbolDataRecord? symbolRecord = GetSymbolRecord(id);
        if (symbolRecord == null)
        {
            return null;
        }
        // None takes frame 0, and MonoOnly always asks for the frame at MonoFrameOffset. Any other
        // preference uses the first mono frame when one exists, else frame 0. For example, 4
        // streams with 1 mono frame give a mono offset of 3.
        if (colorPreference == ColorPreferenceEnum.None)
        {
            return symbolRecord.LoadImage(0);
        }
        if (colorPreference == ColorPreferenceEnum.MonoOnly)
        {
            return symbolRecord.LoadImage(symbolRecord.MonoFrameOffset);
        }
        return symbolRecord.HasMonoImage ? symbolRecord.LoadImage(symbolRecord.MonoFrameOffset) : symbolRecord.LoadImage(0);
    }

    /// <summary>
    /// Uses a raw alternate-stream index, ignoring the colour/mono split.
    /// </summary>
    public IImage? GetImage(string id, int index)
    {
        SymbolDataRecord? symbolRecord = GetSymbolRecord(id);
        if (symbolRecord == null)
        {
            return null;
        }
        return symbolRecord.LoadImage(index);
    }
}
