/*
 * Tests symbol search and library listing against a tiny fruit library instead of the engine's
 * shipped data. WithLibrary writes a three-symbol language model and two .library files, has
 * SymbolLibraryService reload them, and runs the test body. It then deletes the files, restores
 * the saved model bytes and reloads the library files, so each test sees the same small data and
 * leaves the fixture as it found it. The mono-frame test instead writes its own library file and
 * reads it directly with SymbolDataManager.
 */
using Brevity;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.AtlasCore.NetStandard.BrevitySearch;
using PelteMex.LWData;
using PelteMex.Rubicon.Symbols;
using SearchResultType = PelteMex.LWData.SearchResultType;

namespace Program.Tests.Engine;

/// <summary>
/// A small symbol library, written as the program ships its libraries: the symbols and their labels in the language
/// model (Brevity.Data), their images in a .library file; the page has the program reload them. A second library, Pies,
/// holds no symbols and takes only the tag "Library:Off".
/// </summary>
[Collection(EngineCollection.Name)]
public class SymbolSearchTests(EngineFixture engine)
{
    [Fact]
    public async Task SymbolsOfTheLibraryAreFoundByTheirLabelAndTheLibraryIsListed()
    {
        await WithLibrary(async () =>
        {
            var libraries = await engine.Create<SymbolLibraryService>();
            // Single fails if the refresh listed no Fruit library or listed it twice.
            SymbolLibrary fruit = libraries.GetSymbolLibraries().Single(l => l.LibraryName == "Fruit");
            // SymbolCount is 3 although search later hides apple pie, so the count follows the
            // records in the file, not what search allows.
            Assert.Equal(("Fruit", 3), (fruit.FamilyName, fruit.SymbolCount));

            var search = await engine.Create<SymbolSearchService>();
            // "apple pie" is tagged with a library the settings leave off.
            SymbolSearchResult found = Assert.Single(search.Search("Apple", null));
            // "Apple" must match the label "red apple" whatever the case, and the hit's id is the
            // record id as a string.
            Assert.Equal(("1", "red apple", SearchResultType.Symbol), (found.Id, found.Name, found.Type));
            // No label contains cherry, so an empty result, not null, is expected.
            Assert.Empty(search.Search("cherry", null));
        });
    }

    [Fact]
    public async Task ABlackAndWhiteSearchFindsOnlySymbolsWithAMonoImageUnderTheirMonoId()
    {
        await WithLibrary(async () =>
        {
            var search = await engine.Create<SymbolSearchService>();
            var blackAndWhite = new SymbolSearchFilterOptions { ColorScheme = SymbolColorScheme.BlackAndWhite };
            // Banana is the only record with a mono frame, and its black-and-white hit carries its
            // id with ".BW" appended.
            Assert.Equal("2.BW", Assert.Single(search.Search("banana", blackAndWhite)).Id);
            // Apple has no mono frame, so the black-and-white filter drops it.
            Assert.Empty(search.Search("apple", blackAndWhite));
            // The same word without a filter still finds apple under its plain id, so the drop
            // comes from the colour scheme alone.
            Assert.Equal("1", Assert.Single(search.Search("apple", null)).Id);
        });
    }

    [Fact]
    public async Task ATagLookupInALibraryThatFindsNoTagLeavesLaterSearchesUnrestricted()
    {
        await WithLibrary(async () =>
        {
            // Pies carries only the off tag, so a category lookup there returns null.
            Assert.Null(LWDataManager.LanguageManager.GetSymbolListFromTag("Category:Vegetables", "Pies"));
            var search = await engine.Create<SymbolSearchService>();
            // The search after the failed lookup must still find apple, so the lookup leaves no
            // restriction behind.
            Assert.Equal("1", Assert.Single(search.Search("apple", null)).Id);
        });
    }

    [Fact]
    public void TheMonoImageOfASymbolWithTwoColourFramesIsTheFrameAfterThem()
    {
        // Colour frames 10 and 20 pixels wide, then the mono frame 30 pixels wide.
        string path = Path.Combine(engine.Root, "Frames.library");
        using (var file = new LibraryFile())
        {
            file.Open(path);
            var folder = new SymbolDataFolder("Frames", false) { LibraryName = "Frames", FamilyName = "Frames" };
            file.RootFolder!.Add(folder);
            // One mono frame is declared, so the three streams added below are read as two colour
            // frames followed by the mono frame.
            var symbol = new SymbolDataRecord("1") { MonoFrameCount = 1 };
            folder.Add(symbol);
            // Streams are added in width order, so the width of the returned image tells which
            // frame was picked.
            foreach (int width in new[] { 10, 20, 30 })
                symbol.AddAltStream((writer, _) => { writer.Write(Png(width)); return true; }, null, DataManager.RecordCompressionEnum.Default);
        }
        // The writing DataManager has been disposed at the end of its using block before the file
        // is opened read-only here.
        using var symbols = new SymbolDataManager(NullLogger.Instance);
        symbols.OpenReadOnly(path);
        // Both MonoOnly and MonoThenColor must return width 30, the third stream.
        Assert.Equal((30, 30), (symbols.GetImage("1", ColorPreferenceEnum.MonoOnly)!.Width, symbols.GetImage("1", ColorPreferenceEnum.MonoThenColor)!.Width));

        static byte[] Png(int width)
        {
            using var bitmap = new SkiaSharp.SKBitmap(width, 10);
            // Only the width varies between streams, so each frame can be told apart by its
            // decoded width.
            return bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
        }
    }

    /// <summary>
    /// Runs <paramref name="test"/> with the engine's language model and libraries replaced by the small libraries;
    /// puts the fixture's back afterwards.
    /// </summary>
    private async Task WithLibrary(Func<Task> test)
    {
        string model = Path.Combine(engine.Paths.LanguagesDataPath, BrevityBase.ModelFileName);
        string library = Path.Combine(engine.Paths.SymbolLibraryFolderPath, "Fruit.library");
        string pies = Path.Combine(engine.Paths.SymbolLibraryFolderPath, "Pies.library");
        // The shipped model bytes are kept in memory before being overwritten, so the finally
        // block can restore them exactly.
        byte[] shipped = File.ReadAllBytes(model);
        // Red apple and banana share the PCS\Core library tag, and apple pie gets Library:Off;
        // WriteModel reuses a tag that already exists, so the shared tag is created once.
        WriteModel(model, (1, "red apple", @"Library:PCS\Core"), (2, "banana", @"Library:PCS\Core"), (3, "apple pie", "Library:Off"));
        using (var file = new LibraryFile())
        {
            file.Open(library);
            // The folder lists both library tags the model uses, and only banana gets a mono
            // frame, which the black-and-white test relies on.
            var folder = new SymbolDataFolder("Fruit", false) { LibraryName = "Fruit", FamilyName = "Fruit", IsReadOnly = true, CompositeNameList = [@"Library:PCS\Core", "Library:Off"] };
            file.RootFolder!.Add(folder);
            foreach (var id in new[] { "1", "2", "3" })
                folder.Add(new SymbolDataRecord(id) { MonoFrameCount = (byte)(id == "2" ? 1 : 0) });
        }
        using (var file = new LibraryFile())
        {
            file.Open(pies);
            file.RootFolder!.Add(new SymbolDataFolder("Pies", false) { LibraryName = "Pies", FamilyName = "Pies", IsReadOnly = true, CompositeNameList = ["Library:Off"] });
        }
        try
        {
            // The reload runs before the test body, so the services see the files just written.
            await (await engine.Create<SymbolLibraryService>()).RefreshSymbolLibraryFiles();
            await test();
        }
        finally
        {
            // The files are deleted and the model restored before the reload, so LoadLibraryFiles
            // picks up only the shipped data again.
            File.Delete(library);
            File.Delete(pies);
            File.WriteAllBytes(model, shipped);
            await LWDataManager.LoadLibraryFiles(Common.NetStandard.Diagnostics.StartupProgress.NoProgress());
        }
    }

    /// <summary>A language model holding the symbols, each with its en-US label and library tag.</summary>
    private static void WriteModel(string path, params (int Id, string Label, string Library)[] symbols)
    {
        var model = new LanguageModel("Brevity", Path.GetDirectoryName(path)!, NullLogger.Instance);
        // A LemmaBoss is built for each sense language against the model and then discarded.
        foreach (Language language in model.CultureBoss.SenseLanguageList)
            _ = new LemmaBoss(language, model);
        Language english = model.CultureBoss.GetLanguageFromISOLanguageName("en-US")!;
        // The en-US label tag is created before any label is set.
        model.TagBoss.CreateTagCore(@"Legacy:Label\en-US");
        foreach (var (id, label, library) in symbols)
        {
            var symbol = new Symbol(id, model);
            model.SymbolBoss.AddSymbol(symbol);
            symbol.SetLabels(label, english);
            // The library tag is looked up first, so symbols sharing a library reuse one tag core;
            // only a missing tag is created, and it is typed as a library tag.
            symbol.AddTag(model.TagBoss.GetTagCore(library) ?? model.TagBoss.CreateTagCore(library, TagTypeEnum.Library));
        }
        // Tag indices are reset after all tags are added and before the model is saved.
        model.TagBoss.ResetTagIndices();
        model.SaveToBinary(path, new SerializationContext(StorageMethodEnum.ClassicBinary));
    }

    /// <summary>
    /// A DataManager with a null logger that the tests use to open and fill .library files.
    /// </summary>
    private sealed class LibraryFile() : DataManager.DataManager(NullLogger.Instance);
}
