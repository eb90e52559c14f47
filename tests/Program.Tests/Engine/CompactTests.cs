/*
 * Checks that removing a page whose picture makes the activity file large shrinks the file on the
 * next save. The open activity must keep saving to the compacted file, and reloading it must show
 * only the remaining page with its texts in order. Noise supplies an image that compresses poorly
 * so the drop in size is clear, and Text sets a button's text through the designer.
 */
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.Activities.ActivityBrowser;
using PelteMex.Rubicon.Design;
using SkiaSharp;
using Page = PelteMex.Atom.Page;

namespace Program.Tests.Engine;

[Collection(EngineCollection.Name)]
public class CompactTests(EngineFixture engine)
{
    [Fact]
    public async Task SavingAfterAPageWithABigPictureIsRemovedCompactsTheFileWhichStillOpensWithItsPages()
    {
        string file;
        long full, compacted;
        using (var d = await DesignSurface.Open(engine, "Compact"))
        {
            file = d.Activity.GetFileName();
            int home = d.Activity.GetCurrentPageId();
            int photos = d.Activity.AddPage("Photos", 800, 600)!.Value;
            Assert.True(d.Activity.OpenPage(photos));
            Atom photo = d.Place(100, 100);
            // The noise image becomes a symbol whose reference is set on the new button, so the
            // page holds the picture.
            string picture = d.Activity.GetSymbolEditorInterface().CreateImage(Noise());
            await d.Designer.SetAtomValues([new AtomValueChanges { AtomId = photo.UniqueId, Changes = [
                new AtomPropertyValue("SymbolRef", picture, AtomPropertyType.Symbol)] }]);
            d.Designer.SaveOpenPages();
            full = new FileInfo(file).Length;
            // More than 400,000 bytes shows the picture was stored with the page.
            Assert.True(full > 400_000, $"{full}");

            Assert.True(d.Activity.OpenPage(home));
            await Text(d, d.Place(100, 100), "Kept");
            Assert.True(d.Activity.RemovePage(photos));
            d.Designer.SaveOpenPages();
            compacted = new FileInfo(file).Length;
            // Less than half the earlier size shows that the removed page's picture left the file.
            Assert.True(compacted < full / 2, $"{full} -> {compacted}");

            // The activity stays open on the compacted file and goes on saving.
            await Text(d, d.Place(300, 100), "Later");
            d.Designer.SaveOpenPages();
            Assert.False(d.Designer.HasUnsavedChanges());
        }

        using var callbacks = new PageCallbacks(engine);
        var again = await engine.Create<ActivityManager>();
        try
        {
            again.LoadActivity(file, ApplicationMode.Design);
            var home = Assert.Single(again.GetActivityTree(false).Children, n => n.Type == "Page");
            Assert.Equal("Home", home.Name);
            Assert.True(again.OpenPage(home.Id));
            // The opened page is read from the engine's current window so its atoms can be listed.
            Page page = engine.AppMngr.AppUI.CurrentWindow.MainWindow.CurrentPage;
            Assert.Equal(["Kept", "Later"], page.Children.Select(a => again.GetDesignerInterface().GetAtomTextPlain(a.UniqueId)));
        }
        finally
        {
            again.Dispose();
        }
    }

    private static Task Text(DesignSurface d, Atom atom, string text) =>
        d.Designer.SetAtomValues([new AtomValueChanges { AtomId = atom.UniqueId, Changes = [new AtomPropertyValue("RichTextEditorMarkedUpText", text, AtomPropertyType.RichText)] }]);

    /// <summary>A picture that does not compress: 400x400 pixels of noise, about 600 KB as PNG.</summary>
    private static string Noise()
    {
        // A fixed seed gives the same picture on every run.
        var random = new Random(1);
        using var bitmap = new SKBitmap(400, 400);
        for (var y = 0; y < 400; y++)
            for (var x = 0; x < 400; x++)
                bitmap.SetPixel(x, y, new SKColor((uint)random.Next() | 0xFF000000));
        return "data:image/png;base64," + Convert.ToBase64String(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
    }
}
