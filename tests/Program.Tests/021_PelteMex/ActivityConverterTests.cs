using System.Drawing;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using Brevity;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.BrevitySearch;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.ActivityConverter;
using PelteMex.Rubicon.InteropServices.Images;
using PelteMex.TitanConverter;
using ProjectSys;
using SkiaSharp;

namespace Program.Tests.ActivityConversion;

/// <summary>
/// The headless converter's statics (LWDataManager, ImageFactory, the thumbnail generator) are per process and
/// initialised once, so its tests run in this one collection, apart from the other collections.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class ConverterCollection
{
    public const string Name = "ActivityConverter";
}

/// <summary>Legacy boards written with 021's own writer, and the data the converter opens.</summary>
internal static class LegacyBoards
{
    /// <summary>The font folder the tests point the converter at (Debian package fonts-dejavu-core).</summary>
    public const string FontDir = "/usr/share/fonts/truetype/dejavu";

    /// <summary>An 8x6 inch board with one blue text button per label, each 3 inches square, 4 inches apart.</summary>
    public static string Write(string dir, string font, params string[] labels)
    {
        string path = Path.Combine(dir, "Test.bm2");
        Build(font, labels).SaveBoard(path, TitanBoard.MaxBoardVersion);
        return path;
    }

    public static TitanBoard Build(string font, params string[] labels)
    {
        var board = new TitanBoard();
        board.BackgroundButton.BoundingBox = new Rectangle(0, 0, 800000, 600000);
        board.BackgroundButton.Status = new TitanStatus();
        for (int i = 0; i < labels.Length; i++)
        {
            var text = new TitanTextItem { Text = labels[i], BoundingBox = new Rectangle(100000 + i * 400000, 200000, 0, 0) };
            text.Font.Name = font;
            text.Font.Size = 14;
            board.ButtonList.Add(new TitanButton
            {
                BoundingBox = new Rectangle(50000 + i * 400000, 50000, 300000, 300000),
                BodyColor = 0xFF0000FF,
                Status = new TitanStatus(),
                ItemList = { text },
            });
        }
        return board;
    }

    /// <summary>
    /// A .zbp package of folder "Boards" holding one board: type byte, folder name, entry count, per entry its
    /// name and declared size, then per entry its zlib payload after its compressed size; cut drops payload bytes.
    /// </summary>
    public static string WritePackage(string dir, string entryName, byte[] board, int cut = 0)
    {
        var payload = new MemoryStream();
        using (var zlib = new ZLibStream(payload, CompressionLevel.Optimal, true))
            zlib.Write(board);
        string path = Path.Combine(dir, "Boards.zbp");
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write((byte)1);
        writer.Write(6u);
        writer.Write("Boards"u8);
        writer.Write(1u);
        writer.Write((uint)entryName.Length);
        writer.Write(Encoding.ASCII.GetBytes(entryName));
        writer.Write((uint)board.Length);
        writer.Write((uint)payload.Length);
        writer.Write(payload.ToArray()[..^cut]);
        return path;
    }

    /// <summary>What LWDataManager.Open reads: an empty language model and one empty symbol library.</summary>
    public static (string Shared, string App) StageData(string root)
    {
        string languages = Directory.CreateDirectory(Path.Combine(root, "shared", "Languages")).FullName;
        string symbols = Directory.CreateDirectory(Path.Combine(root, "shared", "Symbols")).FullName;
        var model = new LanguageModel("Brevity", languages, NullLogger.Instance);
        _ = new LemmaBoss(model.CultureBoss.ActiveLanguage, model);
        model.SaveToBinary(Path.Combine(languages, BrevityBase.ModelFileName), new SerializationContext(StorageMethodEnum.ClassicBinary));
        using (var library = new LibraryFile())
        {
            library.Open(Path.Combine(symbols, "Test.library"));
            library.RootFolder!.Add(new SymbolDataFolder("Test", false) { LibraryName = "Test", FamilyName = "Test" });
        }
        return (Path.Combine(root, "shared"), Directory.CreateDirectory(Path.Combine(root, "app")).FullName);
    }

    /// <summary>Writes a symbol library file as SymbolDataManager reads it (SymbolDataManager won't create one).</summary>
    private sealed class LibraryFile() : DataManager.DataManager(NullLogger.Instance);
}

/// <summary>One board converted once by the headless converter, shared by the tests that read the result.</summary>
public sealed class ConvertedBoard
{
    public readonly string Dir = Directory.CreateTempSubdirectory("conv021-").FullName;
    public readonly HeadlessActivityConverter Converter;
    public readonly HeadlessConversionResult Result;

    public ConvertedBoard()
    {
        var (shared, app) = LegacyBoards.StageData(Dir);
        Converter = new HeadlessActivityConverter(new HeadlessConverterOptions
        {
            SharedDataPath = shared, ApplicationDataPath = app, FontPaths = [LegacyBoards.FontDir],
        });
        Result = Converter.Convert(LegacyBoards.Write(Dir, "DejaVu Sans", "Hello", "World"), Path.Combine(Dir, "out.bpf"));
    }
}

[Collection(ConverterCollection.Name)]
public class HeadlessActivityConverterTests(ConvertedBoard converted) : IClassFixture<ConvertedBoard>
{
    private static MpsManager Open(string path)
    {
        var activity = new MpsManager(NullLogger.Instance);
        activity.OpenReadOnly(path);
        return activity;
    }

    [Fact]
    public void ConvertTurnsLegacyBoardIntoActivityWhosePageHoldsTheLabelledButtons()
    {
        Assert.True(converted.Result.Succeeded, string.Join(",", converted.Result.Warnings));
        Assert.Equal(1, converted.Result.PageCount);

        using MpsManager activity = Open(converted.Result.OutputPath);
        MpsPage page = activity.FindFirstPage(true);
        Assert.Equal("Test", page.Name);
        XDocument xml = null;
        Assert.True(page.GetAltStream(MpsPage.PAGE_STREAM_INDEX).Load((r, _) => (xml = XDocument.Load(r.BaseStream)) != null, null));
        var buttons = xml.Descendants("button").ToList();
        Assert.Equal(2, buttons.Count);
        Assert.EndsWith("Hello", buttons[0].Descendants("text").Single().Attribute("value").Value);
        Assert.EndsWith("World", buttons[1].Descendants("text").Single().Attribute("value").Value);
    }

    [Fact]
    public void ASetPositionActionWithNoCoordinatesStillConvertsEveryButtonOfTheBoard()
    {
        string dir = Directory.CreateTempSubdirectory("conv021-").FullName;
        TitanBoard board = LegacyBoards.Build("DejaVu Sans", "Hello", "World");
        board.ButtonList[0].ActionList = [new TitanAction(TitanActionEnum.SetPosition) { Data = "@\0\0"u8.ToArray() }];
        board.SaveBoard(Path.Combine(dir, "Test.bm2"), TitanBoard.MaxBoardVersion);

        HeadlessConversionResult result = converted.Converter.Convert(Path.Combine(dir, "Test.bm2"), Path.Combine(dir, "out.bpf"));

        Assert.True(result.Succeeded, string.Join(",", result.Warnings));
        using MpsManager activity = Open(result.OutputPath);
        XDocument xml = null;
        Assert.True(activity.FindFirstPage(true).GetAltStream(MpsPage.PAGE_STREAM_INDEX).Load((r, _) => (xml = XDocument.Load(r.BaseStream)) != null, null));
        Assert.Equal(2, xml.Descendants("button").Count());
    }

    [Fact]
    public void ThumbnailGeneratorRendersTheSavedPageAtThumbnailSizeWithTheButtonsPainted()
    {
        using MpsManager activity = Open(converted.Result.OutputPath);
        using SKBitmap thumbnail = SKBitmap.Decode(activity.FindFirstPage(true).LoadThumbnailRaw());

        // Page.Save stores it as JPEG; an 8x6 inch page (768x576) fits the 1024 thumbnail side at scale 4/3.
        Assert.Equal((1024, 768), (thumbnail.Width, thumbnail.Height));
        SKColor button = thumbnail.GetPixel(256, 100), between = thumbnail.GetPixel(512, 256), below = thumbnail.GetPixel(256, 600);
        Assert.True(button.Blue > 200 && button.Red < 60 && button.Green < 60, button.ToString());
        Assert.All(new[] { between, below }, c => Assert.True(c.Red > 240 && c.Green > 240 && c.Blue > 240, c.ToString()));
        // Each button's label is drawn in its button, so the second button holds dark text too.
        Assert.Contains(Enumerable.Range(600, 340).SelectMany(x => Enumerable.Range(80, 340).Select(y => thumbnail.GetPixel(x, y))), c => c.Blue < 100);
    }

    [Fact]
    public void AButtonsBackgroundImageIsPaintedOverItsBackgroundFill()
    {
        using var green = new SKBitmap(10, 10);
        green.Erase(SKColors.Lime);
        using var button = new ButtonRenderData
        {
            AtomId = "b", Rect = new AtomRect(0, 0, 10, 10),
            Background = [new RectDrawShape(new AtomRectF(0, 0, 10, 10), System.Drawing.Color.Red)],
            BackgroundImage = new AtomBackgroundImageRenderData
            {
                ImageSrc = new RefCountedImageProxy(ImageFactory.LoadFromData(green.Encode(SKEncodedImageFormat.Png, 100).ToArray())),
                Rect = new AtomRectF(0, 0, 10, 10),
            },
        };

        byte[] png = SkiaThumbnailRasterizer.Create([LegacyBoards.FontDir]).GenerateThumbnail([button], new AtomSizeF(10, 10), false);

        using SKBitmap thumbnail = SKBitmap.Decode(png);
        Assert.Equal(SKColors.Lime, thumbnail.GetPixel(5, 5));
    }

    [Fact]
    public void PackagedBoardIsExpandedAndConverted()
    {
        string dir = Directory.CreateTempSubdirectory("conv021-").FullName;
        string package = LegacyBoards.WritePackage(dir, "Test.bm2", LegacyBoards.Build("DejaVu Sans", "Hello").SaveToBuffer(TitanBoard.MaxBoardVersion));

        HeadlessConversionResult result = converted.Converter.Convert(package, Path.Combine(dir, "out.bpf"));

        Assert.True(result.Succeeded, string.Join(",", result.Warnings));
        Assert.Equal(1, result.PageCount);
    }

    [Fact]
    public void KeyColourFillingASmallSquareOfALargeBitmapIsFoundForTransparency()
    {
        // The converter's statics (the fixture) make ImageFactory load Skia images, as for bitmap art.
        using var bitmap = new SKBitmap(1000, 1000);
        bitmap.Erase(SKColors.White);
        bitmap.Erase(SKColors.Red, new SKRectI(45, 45, 75, 75));

        using var image = ImageFactory.LoadFromData(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());

        Assert.True(image.UsesTransparency(0xFFFF0000));
    }

    [Theory]
    [InlineData(106)] // freeform outlines start here, their vertex count in the slot later versions use for the usage count
    [InlineData(109)] // symbolate buttons start here, with no symbolate settings stored before 110
    public void BoardSavedAsOlderVersionWithFreeformOrSymbolateButtonConverts(short version)
    {
        string dir = Directory.CreateTempSubdirectory("conv021-").FullName, path = Path.Combine(dir, "Test.bm2");
        TitanBoard board = LegacyBoards.Build("DejaVu Sans", "Hello", "World");
        if (version == 106)
            (board.ButtonList[0].VertexCount, board.ButtonList[0].Vertices) = (3, [new(50000, 50000), new(350000, 50000), new(50000, 350000)]);
        else
            (board.ButtonList[0].ButtonType, board.ButtonList[0].Status.SymbolateInfo) = (TitanButtonType.Symbolate, new TitanSymbolateInfo());
        board.SaveBoard(path, version);

        HeadlessConversionResult result = converted.Converter.Convert(path, Path.Combine(dir, "out.bpf"));

        Assert.True(result.Succeeded, string.Join(",", result.Warnings));
        Assert.Equal(1, result.PageCount);
    }

    [Theory]
    [InlineData("Test.bm2", 1)]
    [InlineData("../escaped-021.bm2", 0)]
    public void PackageWithTruncatedPayloadOrParentPathIsRefusedAsInvalid(string entryName, int cut)
    {
        string dir = Directory.CreateTempSubdirectory("conv021-").FullName, output = Path.Combine(dir, "out.bpf");
        string package = LegacyBoards.WritePackage(dir, entryName, LegacyBoards.Build("DejaVu Sans", "Hello").SaveToBuffer(TitanBoard.MaxBoardVersion), cut);

        HeadlessConversionResult result = converted.Converter.Convert(package, output);

        Assert.Equal(["InvalidPackage"], result.Warnings);
        Assert.False(File.Exists(output));
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "Boardmaker Studio", "escaped-021.bm2")));
    }
}

public class MetafileHelperTests
{
    [Fact]
    public void EnhancedMetafileCommentAfterAnotherRecordIsFound()
    {
        // Header (108 bytes, 4 records), SETMAPMODE, GDICOMMENT, EOF: the walk must step by each record's size.
        uint[] header = new uint[27];
        (header[0], header[1], header[10], header[11], header[12], header[13]) = (1, 108, MetafileHelper.EnhancedSignature, 0x10000, 156, 4);
        byte[] emf = MemoryMarshal.AsBytes<uint>([.. header, 17, 12, 1, 70, 16, 4, 0, 14, 20, 0, 16, 20]).ToArray();

        Assert.True(MetafileHelper.EnhancedHasComments(emf));
    }
}
