/*
 * Checks that a button's symbol image can be set, replaced and edited in the designer.
 * Solid-colour PNG data URLs become images through SymbolEditorInterface, and SetAtomValues points
 * the button's SymbolRef at them. The context-menu editor path then follows EditSymbolSelected to
 * find the atom and symbol. The test paints on the decoded image, registers the result as a new
 * image, saves it with SymEdit, and undoes that edit. Png and Decode convert between SkiaSharp
 * bitmaps and base64 data URLs.
 */
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Images;
using SkiaSharp;
using Button = PelteMex.Atom.Button;

namespace Program.Tests.Engine;

[Collection(EngineCollection.Name)]
public class SymbolEditorTests(EngineFixture engine)
{
    [Fact]
    public async Task AButtonsSymbolIsSetReplacedAndEditedInTheSymbolEditor()
    {
        using var d = await DesignSurface.Open(engine, "Symbols");
        Button b = (Button)d.Place(100, 100);
        SymbolEditorInterface editor = d.Activity.GetSymbolEditorInterface();
        // CreateImage returns the identifier that SymbolRef later holds.
        string red = editor.CreateImage(Png(SKColors.Red)), green = editor.CreateImage(Png(SKColors.Lime));
        await Set(b.UniqueId, red, AtomPropertyType.Symbol);
        Assert.Equal(red, b.SymbolRef.Identifier);
        await Set(b.UniqueId, green, AtomPropertyType.Symbol);
        Assert.Equal(green, b.SymbolRef.Identifier);
        Assert.True(b.SymbolRef.HasValidSymbol);

        // The context menu's symbol editor: the page is told which symbol to edit, loads its image,
        // draws on it and sends the new image back for the symbol.
        (string Atom, string Symbol)? asked = null;
        d.Designer.EditSymbolSelected += (atom, symbol) => asked = (atom, symbol);
        Assert.True(d.ContextMenu(d.Center(b), "activities.contextMenu.symbolEditor"));
        Assert.Equal(green, asked!.Value.Symbol);
        using SKBitmap image = Decode(editor.GetImage(asked.Value.Symbol));
        // Any pixel of the 20×20 solid image will do here; (5, 5) is lime.
        Assert.Equal(SKColors.Lime, image.GetPixel(5, 5));
        using (var canvas = new SKCanvas(image))
            canvas.DrawRect(0, 0, 10, 10, new SKPaint { Color = SKColors.Blue });
        string edited = editor.CreateImage("data:image/png;base64," + Convert.ToBase64String(image.Encode(SKEncodedImageFormat.Png, 100).ToArray()));
        await Set(asked.Value.Atom, edited, AtomPropertyType.SymEdit);

        Assert.Equal(edited, b.SymbolRef.Identifier);
        using SKBitmap shown = Decode(editor.GetImage(b.SymbolRef.Identifier));
        // The blue square covers 0–10, so (5, 5) turns blue while (15, 15) stays lime.
        Assert.Equal((SKColors.Blue, SKColors.Lime), (shown.GetPixel(5, 5), shown.GetPixel(15, 15)));
        Assert.True(d.Designer.Undo());
        // The atom is looked up again by id. One Undo reverts only the SymEdit change, so the
        // symbol goes back to green, not red.
        Assert.Equal(green, ((Button)d.Atom(b.UniqueId)).SymbolRef.Identifier);

        // A page saved first (AddPage saves the new one) leaves the images of this unsaved page in the file.
        d.Activity.AddPage("Two", 800, 600);
        using SKBitmap kept = Decode(editor.GetImage(green));
        Assert.Equal(SKColors.Lime, kept.GetPixel(15, 15));

        // Each call changes only SymbolRef. The type chooses between setting a symbol and saving
        // an edit of one.
        Task Set(string atom, string symbol, AtomPropertyType type) =>
            d.Designer.SetAtomValues([new AtomValueChanges { AtomId = atom, Changes = [new AtomPropertyValue("SymbolRef", symbol, type)] }]);
    }

    /// <summary>
    /// Makes a 20×20 bitmap in one colour and encodes it as a PNG data URL at quality 100.
    /// </summary>
    internal static string Png(SKColor color)
    {
        using var bitmap = new SKBitmap(20, 20);
        bitmap.Erase(color);
        return "data:image/png;base64," + Convert.ToBase64String(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
    }

    /// <summary>
    /// Everything up to the first comma is the data URL header, and the rest is base64 image bytes.
    /// </summary>
    private static SKBitmap Decode(string dataUrl) => SKBitmap.Decode(Convert.FromBase64String(dataUrl[(dataUrl.IndexOf(',') + 1)..]));
}
