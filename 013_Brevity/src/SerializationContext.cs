/*
 * Holds the option flags that steer saving and loading of a model, such as whether tags are
 * written as shared keys, whether sense labels are left out, which unflagged or unmarked tokens
 * are skipped and how XML is indented. The constructor fills in defaults and then SetStorageMethod
 * lays a preset for the chosen storage method over them. Any per-flag change must therefore come
 * after the last SetStorageMethod call, or the preset overwrites it. The sense store's save and
 * load methods read these flags, and XML files take their writer settings from
 * GetXMLWriterSettings.
 */
using Brevity.Diagnostics;
using System.Collections.Generic;

using System.Text;
using System.Xml;

namespace Brevity;

public class SerializationContext
    {
    public bool UseVerboseNames { get; set; }
    public bool SkipUnflaggedTokens { get; set; }
    public bool SkipInternalUnflaggedTokens { get; set; }
    public bool SkipUnmarkedTokens { get; set; }
    public bool IncludeTagDefinitions { get; set; }
    public bool LoadTagDefinitions { get; set; }
    public bool UseRigorousTagChecks { get; set; }
    public bool UseKeysForTags { get; set; }
    public bool UseKeysForTagsForXML { get; set; }
    public bool UseTagsElement { get; set; }
    public bool UseIndenting { get; set; }
    public bool OmitSenseLabels { get; set; }
    public bool IncludeInflectors { get; set; }

    public bool CombineLexemesWithinPartemes { get; set; }
    public bool CombineLexemesWithinSenses { get; set; }
    public bool CombineTags { get; set; }
    public bool IncludeHighestID { get; set; }
    public bool SkipLexemeList { get; set; }
    public bool SkipSenseResolution { get; set; }

    /// <summary>
    /// Encoding handed to the BinaryWriter when the sense store saves to a binary file;
    /// GetXMLWriterSettings ignores it and sets its own encoding.
    /// </summary>
    public System.Text.Encoding StringEncoding { get; set; }

    public List<string> LibraryCompositeNameList { get; set; }

    public LexemeExportEnum LexemeExportType { get; set; }
    public bool SortPartemes { get; set; }

    public bool DelayPartemeIndexing { get; set; } // use after partemes are sorted

    // Profiling
    internal BinaryLoadProfiler? BinaryLoadProfiler { get; set; }

    #region Synthetic Properties

    /// <summary>
    /// Read-only inverse of SkipUnflaggedTokens. The binary save counts senses with
    /// SkipUnflaggedTokens and writes them with this property, and because both come from one flag
    /// the written count always matches the senses written.
    /// </summary>
    public bool IncludeUnflaggedTokens
        {
        get { return SkipUnflaggedTokens == false; }
        }

    public bool IncludeInternalUnflaggedTokens
        {
        get { return SkipInternalUnflaggedTokens == false; }
        }

    public bool IncludeUnmarkedTokens
        {
        get { return SkipUnmarkedTokens == false; }
        }

    public bool IsImport { get; set; }

    public string XMLSeparator { get; set; }

    #endregion


    public StorageMethodEnum StorageMethod { get; set; }

    #region Constructors

    /// <summary>
    /// The closing SetStorageMethod(Unknown) only records Unknown and returns, so the values set
    /// here stand until a concrete method is chosen.
    /// </summary>
    public SerializationContext()
        {
        // set defaults here
        UseVerboseNames = true;
        SkipUnflaggedTokens = false;
        SkipInternalUnflaggedTokens = false;
        SkipUnmarkedTokens = false;
        IncludeTagDefinitions = true;
        UseRigorousTagChecks = true;

        UseKeysForTags = true;
        UseKeysForTagsForXML = false;
        UseTagsElement = true;
        UseIndenting = true;
        OmitSenseLabels = false;
        CombineLexemesWithinPartemes = false;
        CombineLexemesWithinSenses = false;
        CombineTags = false;

        SkipLexemeList = false;
        SkipSenseResolution = false;
        SortPartemes = false;
        DelayPartemeIndexing = true;

        IncludeInflectors = false;

        IsImport = false;

        StringEncoding = System.Text.Encoding.UTF8;

        LexemeExportType = LexemeExportEnum.All;

        XMLSeparator = "  ";

        LibraryCompositeNameList = new List<string>();

        SetStorageMethod(StorageMethodEnum.Unknown);
        }

    /// <summary>
    /// Runs the parameterless constructor first so every property has its default, then overlays
    /// the preset for storageMethod.
    /// </summary>
    public SerializationContext(StorageMethodEnum storageMethod) : this()
        {
        SetStorageMethod(storageMethod);
        }

    #endregion

    /// <summary>
    /// Stores the method and, for a known one, overwrites a fixed group of flags. Flags a case does
    /// not list keep their earlier value, so choosing MinimalBinary after MinimalXML leaves
    /// UseIndenting false.
    /// </summary>
    public void SetStorageMethod(StorageMethodEnum storageMethod)
        {
        StorageMethod = storageMethod;

        if (StorageMethod == StorageMethodEnum.Unknown)
            {
            return; // we can't set anything else as long as StorageMethodEnum is unknown, successive calls to SetStorageMethod will customize whichever aspects specified externally 
            }

        switch (StorageMethod)
           {
            case StorageMethodEnum.ClassicBinary:
                UseKeysForTags = true;
                OmitSenseLabels = false;
                break;
            case StorageMethodEnum.MinimalBinary:
                UseKeysForTags = true;
                OmitSenseLabels = true; // this removes labels from the export, but leaves them in memory
                break;
            case StorageMethodEnum.ClassicXML:
                UseVerboseNames = true;
                UseKeysForTagsForXML = false;
                UseTagsElement = true;
                UseIndenting = true;
                OmitSenseLabels = false;
                CombineLexemesWithinPartemes = false;
                CombineLexemesWithinSenses = false;
                CombineTags = false;

                XMLSeparator = "  "; // classic two space indent

                break;
            case StorageMethodEnum.VerboseXML:
                UseVerboseNames = true;
                UseKeysForTagsForXML = false;
                UseTagsElement = false;
                UseIndenting = true;
                OmitSenseLabels = false;
                CombineLexemesWithinPartemes = false;
                CombineLexemesWithinSenses = false;
                CombineTags = false;

                XMLSeparator = "\t";

                break;
            case StorageMethodEnum.ReadableXML:
                UseVerboseNames = false;
                UseKeysForTagsForXML = false;
                UseTagsElement = false;
                UseIndenting = true;
                OmitSenseLabels = false;
                CombineLexemesWithinPartemes = false;
                CombineLexemesWithinSenses = false;
                CombineTags = false;

                XMLSeparator = "\t";

                break;
            case StorageMethodEnum.MinimalXML:
                UseVerboseNames = false;
                UseKeysForTagsForXML = true;
                UseTagsElement = false;
                UseIndenting = false;
                OmitSenseLabels = true;
                CombineLexemesWithinPartemes = true;
                CombineLexemesWithinSenses = true;
                CombineTags = true;

                XMLSeparator = "\t";

                break;
            }

        // generic initial configuration (still subject to customization)
        if (IsBinary(StorageMethod) == false) // if XML
            {
            // For XML methods the general tag-key flag is replaced by the XML-specific one, so
            // ClassicXML, VerboseXML and ReadableXML end with UseKeysForTags false and MinimalXML
            // ends with it true.
            UseKeysForTags = UseKeysForTagsForXML;
            }

        // CombineTags stays on only while tag keys are used; MinimalXML is the only case that
        // turns it on.
        if(UseKeysForTags == false)
            {
            CombineTags = false;
            }

        }

    public bool IsBinaryStorage()
        {
        return IsBinary(StorageMethod);
        }



    /// <summary>
    /// Only the two binary methods return true; Unknown and every XML method count as non-binary.
    /// </summary>
    public static bool IsBinary(StorageMethodEnum saveMethod)
        {
        if (saveMethod == StorageMethodEnum.ClassicBinary || saveMethod == StorageMethodEnum.MinimalBinary)
            {
            return true;
            }
        else
            {
            return false;
            }
        }

    /// <summary>
    /// Indent is always true, so with UseIndenting false each element still starts on a new line
    /// but gets no indent characters. The encoding is always UTF-16 (Encoding.Unicode), whatever
    /// StringEncoding holds.
    /// </summary>
    public System.Xml.XmlWriterSettings GetXMLWriterSettings()
        {
        return new System.Xml.XmlWriterSettings()
            {
            Indent = true,
            IndentChars = UseIndenting ? XMLSeparator : "",
            Encoding = System.Text.Encoding.Unicode
            };
        }

    }
